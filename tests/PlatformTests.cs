/*
 * Checks storage saves and the trial-mode marketplace against the game's platform layer.
 * OpenStorage allows device selection and runs one update, so the manager has a container before
 * Save or Load is called. The save test writes a session and a high score, reads them back into
 * fresh objects, and then overwrites the file with a smaller save.
 */
using System.IO;
using DALVEVIK.SaveGame;
using DALVEVIK.Session;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace DALVEVIK.Tests
{
    public partial class GameTests
    {
        private static SaveManager OpenStorage()
        {
            SaveManager.AllowDeviceSelection = true;
            SaveManager manager = new SaveManager();
            // Without this update the manager has no storage device or container to save to or
            // load from.
            manager.Update(0); // picks the storage device and opens the game's container
            return manager;
        }

        [Fact]
        public void SaveManagerSavesToStorageAndReadsItBack()
        {
            fixture.On(() =>
            {
            SaveManager manager = OpenStorage();
            PlaySession session = PlaySession.NewSession();
            session.TotalPoints = 1234;
            session.BestCombo = 7;
            session.CurrentLevel = 3;
            // AddScore takes its points, combo and level from the session passed to it.
            DALVEVIK.SaveGame.SaveGame.NewSave().AddScore("ABC", session);
            manager.Save();
            Assert.True(File.Exists(Path.Combine(GameFixture.StorageFolder, "Sample Studio", "DALVEVIK", "SaveGame.compsav")));

            // A fresh session and save, loaded through a second manager, show that the values come
            // from the file and not from memory.
            PlaySession.NewSession();
            DALVEVIK.SaveGame.SaveGame.NewSave();
            OpenStorage().Load();

            Assert.Equal(3, PlaySession.Current.CurrentLevel);
            Assert.Equal(1234, PlaySession.Current.TotalPoints);
            DALVEVIK.SaveGame.SaveGame.HighScoreEntry entry = Assert.Single(DALVEVIK.SaveGame.SaveGame.Current.NormalHighScore);
            Assert.Equal("ABC", entry.Name);
            Assert.Equal(7, entry.Combo);

            // A shorter save leaves nothing of the longer one behind it.
            DALVEVIK.SaveGame.SaveGame.NewSave();
            manager.Save();
            // The file's length shrinks to that of an empty save, so the write truncates the
            // earlier, longer contents.
            Assert.Equal(16, new FileInfo(Path.Combine(GameFixture.StorageFolder, "Sample Studio", "DALVEVIK", "SaveGame.compsav")).Length);
            });
        }

        [Fact]
        public void TheGameStaysUnpaidAfterTheMarketplace()
        {
            Assert.True(Guide.IsTrialMode);
            Guide.ShowMarketplace(PlayerIndex.One);
            // Showing the marketplace does not end trial mode.
            Assert.True(Guide.IsTrialMode);
        }
    }
}
