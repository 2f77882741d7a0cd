using System.Linq;
using UnityEngine;
using Xunit;

namespace GalnoVo.Tests
{
    /// <summary>The game's image, GIF and sound assets: downloaded, cached, and played.</summary>
    public class AssetTests
    {
        static string GifNote() => Host.ScreenText().Split('\n').Single(l => l.Contains("[gif frame"));

        [Fact]
        public void TheGameLoadsAfterItsAssetsItsGifAnimatesAndItsEventPlaysTheSound()
        {
            using var server = App.Server();
            App.StartToMain(server.Url);
            App.ToPracticeGame();
            Assert.Contains(server.Log, l => l.StartsWith("GET /files/star.png"));
            Assert.Contains(server.Log, l => l.StartsWith("GET /files/chime.wav"));
            Assert.True(App.Until(() => server.Log.Any(l => l.StartsWith("GET /files/coin.gif")) && Host.ScreenText().Contains("[gif frame")));

            App.Click("PlayButton");
            string frame = GifNote();
            Assert.True(App.Until(() => GifNote() != frame, 2), GifNote());
            Assert.True(App.Until(() => GifNote().EndsWith("3/4]"), 2), GifNote());

            Assert.DoesNotContain("[sound] chime", Host.Output);
            App.Touch("Star");
            Assert.Contains("[sound] chime", Host.Output);
        }

        [Fact]
        public void ASecondStartTakesTheImageAndTheGifFromTheCache()
        {
            using var server = App.Server();
            var data = App.NewData();
            App.StartToMain(server.Url, data);
            App.ToPracticeGame();
            Assert.True(App.Until(() => Host.ScreenText().Contains("[gif frame")));
            int downloads = server.Log.Count(l => l.StartsWith("GET /files/star.png") || l.StartsWith("GET /files/coin.gif"));

            App.StartToMain(server.Url, data);
            App.ToPracticeGame();
            Assert.True(App.Until(() => Host.ScreenText().Contains("[gif frame")));
            Assert.Equal(32, App.Find("Star").GetComponentInChildren<SpriteRenderer>().sprite.texture.width);
            Assert.Equal(downloads, server.Log.Count(l => l.StartsWith("GET /files/star.png") || l.StartsWith("GET /files/coin.gif")));
        }

        [Fact]
        public void AGameWithAnAssetTheServerDoesNotKnowNeverShowsItsPlayButton()
        {
            // The image is known and arrives; the sound is not.
            using var server = App.ServerWithGame(game => game.Replace("-000000000003", "-000000000099"));
            App.StartToMain(server.Url);

            App.PracticeGameNeverLoads();
            Assert.Contains(server.Log, l => l.StartsWith("GET /files/star.png"));
            Assert.Contains(server.Log, l => l.Contains("/assets/00000000-0000-4000-8000-000000000099") && l.EndsWith("404"));
        }
    }
}
