/*
 * Extension methods that attach, read and remove data of type T on a Customer through CoopApi's
 * extended information store. Set and Remove throw ArgumentNullException for a null customer
 * before CoopApi is called, while Get passes a null customer on and gets null back.
 */
using System;
using CardShopCoop.Net.Connection;
using CardShopCoop.Net.Messages;
using UnityEngine;

namespace CardShopCoop.Api
{
	public static class CustomerExtensions
	{
		public static T GetExtendedInformation<T>(this Customer customer) where T : class
			=> CoopApi.GetExtendedInformation<T>(customer);

		public static void SetExtendedInformation<T>(this Customer customer, T information) where T : class
		{
			if (customer == null) throw new ArgumentNullException(nameof(customer));
			CoopApi.SetExtendedInformation(customer, information);
		}

		public static bool RemoveExtendedInformation<T>(this Customer customer) where T : class
		{
			if (customer == null) throw new ArgumentNullException(nameof(customer));
			return CoopApi.RemoveExtendedInformation<T>(customer);
		}
	}
}
