/*
 * Checks that StorageManager writes a GameInfo to the storage folder and that a fresh manager
 * reads the same values back, and that an auto save (SaveGameInfo(true)) writes nothing until a
 * device is chosen or while the data equals the last save. Every test starts with no storage
 * folder.
 */
using System;
using System.IO;
using System.Threading;
using Selmetro;
using Xunit;

namespace Selmetro.Tests
{
    [Collection("Game")]
    public class StorageTests
    {
        readonly GameFixture game;

        public StorageTests(GameFixture game)
        {
            this.game = game;
            // Removing the folder starts each test with no save, and its absence is what the auto
            // save check below relies on.
            if (Directory.Exists(game.StorageFolder)) Directory.Delete(game.StorageFolder, true);
        }

        [Fact]
        public void SavedProgressLoadsBackInANewSession()
        {
            var saving = new StorageManager();
            saving.targetData = new GameInfo { currentLevel = 2, currentStage = 7, bgmVolume = 3 };
            saving.targetData.stepRecord[2][7] = 41;
            saving.targetData.clearStage[2] = 7;
            Assert.True(saving.SaveGameInfo(false));
            Assert.False(saving.StorageBusy);
            Assert.Equal(StorageResult.Succeeded, saving.storageResult);

            // A fresh manager holds nothing in memory, so these values can only come from the
            // file.
            var loading = new StorageManager();
            loading.LoadGameInfo();
            Assert.Equal(StorageResult.Succeeded, loading.storageResult);
            Assert.Equal(41, loading.targetData.stepRecord[2][7]);
            Assert.Equal(7, loading.targetData.clearStage[2]);
            Assert.Equal(3, loading.targetData.bgmVolume);
            Assert.Equal(2, loading.targetData.currentLevel);
        }

        [Fact]
        public void AutoSaveSkipsWithoutDeviceAndWhenNothingChanged()
        {
            var manager = new StorageManager();
            manager.targetData = new GameInfo();
            // No device chosen yet: the auto save does nothing and writes no file.
            Assert.True(manager.SaveGameInfo(true));
            Assert.False(Directory.Exists(game.StorageFolder));

            Assert.True(manager.SaveGameInfo(false));
            string file = Directory.GetFiles(game.StorageFolder, "*", SearchOption.AllDirectories)[0];
            // Deleting the file makes any later write show up as the file reappearing.
            File.Delete(file);
            // Same data as the last save: nothing is written again.
            Assert.False(manager.SaveGameInfo(true));
            Assert.False(File.Exists(file));

            manager.targetData.stepRecord[0][0] = 12;
            Assert.True(manager.SaveGameInfo(true));
            // This save may finish in the background, so the test waits up to five seconds before
            // looking for the file.
            Assert.True(SpinWait.SpinUntil(() => !manager.StorageBusy, 5000));
            Assert.True(File.Exists(file));
        }
    }
}
