/*
 * Checks that a game created without registering the test mod still starts the plugin: CoopApi is
 * available with its log and context bound, message types resolve by full name, and frames run
 * without any session.
 */
using CardShopCoop.Api;
using CardShopCoop.Modules.Actions;
using Xunit;

namespace CardShopCoop.Tests
{
    public class StartTests
    {
        [Fact]
        public void PluginStartsAsTheLoaderStartsIt()
        {
            var game = new Game("Solo", registerMod: false);

            Assert.True(CoopApi.IsAvailable);
            Assert.NotNull(CoopApi.Log);
            Assert.Same(game.Binding.Context, CoopApi.Context);
            Assert.Equal(typeof(ActionRollbackMessage), game.Binding.FindType(typeof(ActionRollbackMessage).FullName));
            Game.Frames(game);
            Assert.False(CoopApi.Context.InSession);
        }
    }
}
