using System;
using System.IO;
using System.Linq;
using GalnoVo.StubServer;
using UnityEngine;
using Xunit;

namespace GalnoVo.Tests
{
    /// <summary>The game's image, GIF and sound assets: downloaded, cached, and played.</summary>
    public class AssetTests
    {
        /// <summary>
        /// Single throws unless exactly one screen line carries a GIF note, so callers need exactly
        /// one animated GIF on screen.
        /// </summary>
        static string GifNote() => Host.ScreenText().Split('\n').Single(l => l.Contains("[gif frame"));

        [Fact]
        public void TheGameLoadsAfterItsAssetsItsGifAnimatesAndItsEventPlaysTheSound()
        {
            using var server = App.Server();
            App.StartToMain(server.Url);
            App.ToPracticeGame();
            // ToPracticeGame has already waited for the play button, so the image and the sound
            // must have been fetched before the button shows. The GIF below is instead waited for
            // with Until, so it may arrive later.
            Assert.Contains(server.Log, l => l.StartsWith("GET /files/star.png"));
            Assert.Contains(server.Log, l => l.StartsWith("GET /files/chime.wav"));
            Assert.True(App.Until(() => server.Log.Any(l => l.StartsWith("GET /files/coin.gif")) && Host.ScreenText().Contains("[gif frame")));

            App.Click("PlayButton");
            string frame = GifNote();
            // The note must change within two seconds of play and later reach a note ending in
            // "3/4]", so the GIF keeps stepping through its frames.
            Assert.True(App.Until(() => GifNote() != frame, 2), GifNote());
            Assert.True(App.Until(() => GifNote().EndsWith("3/4]"), 2), GifNote());

            // The chime is logged only after the star is touched, so loading the sound does not
            // play it.
            Assert.DoesNotContain("[sound] chime", Host.Output);
            App.Touch("Star");
            Assert.Contains("[sound] chime", Host.Output);
        }

        [Fact]
        public void ASecondStartTakesTheImageTheGifAndTheSoundFromTheCache()
        {
            // The assets were updated a minute ago, as told by a server five hours away from this device's time zone.
            string dir = App.NewData();
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "data")))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            var local = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
            // The printed offset is five hours from the local one: minus five when the local
            // offset is positive, plus five otherwise. For example, +02:00 becomes -03:00 and
            // 00:00 becomes +05:00. The instant is still one minute ago, so the copies cached in
            // this run count as newer only if the app takes the offset into account.
            string updated = DateTimeOffset.Now.AddMinutes(-1).ToOffset(local + TimeSpan.FromHours(local > TimeSpan.Zero ? -5 : 5)).ToString("yyyy-MM-dd'T'HH:mm:sszzz");
            File.WriteAllText(Path.Combine(dir, "assets.json"), File.ReadAllText(Path.Combine(dir, "assets.json")).Replace("2024-01-01T00:00:00Z", updated));
            // DataDir points at the edited copy; GamePath stays null, so the game document is
            // game.json from that copy.
            using var server = new ApiServer(new ServerOptions { DataDir = dir });
            server.Start();
            // Passing the same data folder to both starts makes the second one the next start on
            // the same device.
            var data = App.NewData();
            App.StartToMain(server.Url, data);
            App.ToPracticeGame();
            // Both the GIF note and the star's sound clip are awaited, so every download has
            // finished before it is counted.
            Assert.True(App.Until(() => Host.ScreenText().Contains("[gif frame") && App.Find("Star").GetComponent<KSoundBehavior>().Clip != null));
            static bool Download(string l) => l.StartsWith("GET /files/star.png") || l.StartsWith("GET /files/coin.gif") || l.StartsWith("GET /files/chime.wav");
            int downloads = server.Log.Count(Download);

            App.StartToMain(server.Url, data);
            App.ToPracticeGame();
            Assert.True(App.Until(() => Host.ScreenText().Contains("[gif frame") && App.Find("Star").GetComponent<KSoundBehavior>().Clip != null));
            // The star's sprite must still come from a 32-pixel-wide texture when it is taken from
            // the cache.
            Assert.Equal(32, App.Find("Star").GetComponentInChildren<SpriteRenderer>().sprite.texture.width);
            // An unchanged count means the second start requested none of the three files again.
            Assert.Equal(downloads, server.Log.Count(Download));
        }

        [Fact]
        public void AGameWithAnAssetTheServerDoesNotKnowNeverShowsItsPlayButton()
        {
            // The image is known and arrives; the sound is not.
            using var server = App.ServerWithGame(game => game.Replace("-000000000003", "-000000000099"));
            App.StartToMain(server.Url);

            // This helper also checks that the spinner stays up and that no output line starts
            // with "[error]".
            App.PracticeGameNeverLoads();
            Assert.Contains(server.Log, l => l.StartsWith("GET /files/star.png"));
            // The server answers the unknown asset id with 404, which is the last field of the log
            // line.
            Assert.Contains(server.Log, l => l.Contains("/assets/00000000-0000-4000-8000-000000000099") && l.EndsWith("404"));
        }

        [Fact]
        public void AGifTheServerDoesNotKnowShowsThePlaceholderWithItsCollider()
        {
            // The trailing quote and braces in the pattern narrow the replacement to the id
            // written just before them.
            using var server = App.ServerWithGame(game => game.Replace("-000000000002\" } }", "-000000000098\" } }"));
            App.StartToMain(server.Url);
            App.ToPracticeGame();
            var coin = App.Find("Coin");
            // The placeholder is waited for because it is set only after the unknown GIF fails.
            Assert.True(App.Until(() => coin.GetComponentInChildren<SpriteRenderer>().sprite != null), Host.ScreenText());
            Assert.Equal("Placeholder", coin.GetComponentInChildren<SpriteRenderer>().sprite.name);
            // The collider must take the size of the placeholder sprite's bounds.
            Assert.Equal((Vector2)coin.GetComponentInChildren<SpriteRenderer>().sprite.bounds.size, coin.GetComponent<BoxCollider2D>().size);
        }

        static byte[] Coin() => File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data", "coin.gif"));

        /// <summary>
        /// The returned status is the one from ReadGif alone; ReadFrames then fills Frames. Passing
        /// a decoder in lets the caller inspect those frames.
        /// </summary>
        static RBGifDecoder.Status Decode(byte[] gif, RBGifDecoder decoder = null)
        {
            decoder ??= new RBGifDecoder();
            var status = decoder.ReadGif(new MemoryStream(gif));
            decoder.ReadFrames();
            return status;
        }

        [Fact]
        public void AGifCutShortOrWithoutColoursIsAFormatErrorAndAPartFrameIsKept()
        {
            // Sixteen bytes of a valid GIF are too few and give a FormatError status.
            Assert.Equal(RBGifDecoder.Status.FormatError, Decode(Coin().Take(16).ToArray()));

            // 100x100 in red and blue, cut off after its first data block.
            var decoder = new RBGifDecoder();
            Decode(new byte[] { 0x47, 0x49, 0x46, 0x38, 0x39, 0x61, 100, 0, 100, 0, 0x80, 0, 0, 255, 0, 0, 0, 0, 255,
                0x2C, 0, 0, 0, 0, 100, 0, 100, 0, 0, 2, 2, 0x44, 0 }, decoder);
            Assert.Single(decoder.Frames);

            // 1x1 without any colour table, in a transparent frame.
            decoder = new RBGifDecoder();
            Decode(new byte[] { 0x47, 0x49, 0x46, 0x38, 0x39, 0x61, 1, 0, 1, 0, 0, 0, 0,
                0x21, 0xF9, 4, 1, 10, 0, 0, 0, 0x2C, 0, 0, 0, 0, 1, 0, 1, 0, 0, 2, 2, 0x44, 1, 0, 0x3B }, decoder);
            Assert.Empty(decoder.Frames);
        }

        [Fact]
        public void AGifFrameDrawsOverThePreviousOneUnlessThatOneIsDisposed()
        {
            // 2x1, colours white, red, blue; frame 1 paints both pixels red, frame 2 paints the right one blue.
            byte[] Gif(byte disposeFirst) => new byte[] { 0x47, 0x49, 0x46, 0x38, 0x39, 0x61, 2, 0, 1, 0, 0x81, 0, 0,
                255, 255, 255, 255, 0, 0, 0, 0, 255, 0, 0, 0,
                0x21, 0xF9, 4, (byte)(disposeFirst << 2), 10, 0, 3, 0, 0x2C, 0, 0, 0, 0, 2, 0, 1, 0, 0, 2, 2, 0x4C, 0x0A, 0,
                0x21, 0xF9, 4, 0, 10, 0, 3, 0, 0x2C, 1, 0, 0, 0, 1, 0, 1, 0, 0, 2, 2, 0x54, 1, 0, 0x3B };
            var decoder = new RBGifDecoder();
            Decode(Gif(0), decoder);
            // Frames[1] is the second frame drawn over the first, so its expected image depends
            // only on the first frame's disposal.
            Assert.Equal(new byte[] { 255, 0, 0, 255, 0, 0, 255, 255 }, decoder.Frames[1].Image);
            Decode(Gif(2), decoder);
            Assert.Equal(new byte[] { 255, 255, 255, 255, 0, 0, 255, 255 }, decoder.Frames[1].Image);
        }

        [Fact]
        public void TheGifPlayerKeepsItsFramesDelaysAndSprite()
        {
            // Host.Reset is called directly because no App.Start runs in this test.
            Host.Reset();
            var player = new GameObject("Gif").AddComponent<RBGifPlayer>();
            var renderer = player.gameObject.AddComponent<SpriteRenderer>();
            // The coin's four frames 200 times over.
            var coin = Coin();
            // The first 19 bytes and the final byte are kept once, and everything between them is
            // repeated 200 times. A GIF trailer byte (0x3B) then closes the file, so 200 copies of
            // four frames give the 800 counted below.
            var longGif = coin.Take(19).Concat(Enumerable.Repeat(coin[19..^1], 200).SelectMany(f => f)).Append((byte)0x3B).ToArray();
            player.LoadFromBytes(longGif);
            player.LoadFromBytes(longGif);
            // The second load, threaded as the first, has all its frames when it returns.
            Assert.Equal(800, player.GetNumberOfFrames());

            player.SetFrame(100);
            Assert.Equal(799, player.CurrentFrameNumber);

            // 0.1 s a frame at 25 frames a second: a new frame every third step.
            player.Play();
            var sprite = renderer.sprite;
            int changes = 0;
            // Fifty steps of 1/25 s make two seconds. A change every third step gives 16 or 17
            // changes, depending on where the first one falls.
            for (int i = 0, frame = player.CurrentFrameNumber; i < 50; i++, frame = player.CurrentFrameNumber)
            {
                Host.Step(1f / 25);
                if (player.CurrentFrameNumber != frame) changes++;
            }
            Assert.InRange(changes, 16, 17);
            // The renderer must keep the same Sprite instance through every frame change.
            Assert.Same(sprite, renderer.sprite);
        }
    }
}
