using System.IO;
using Microsoft.Xna.Framework.Input;
using MySystem;
using Xunit;

namespace Selmetro.Tests
{
    /// <summary>
    /// The title's jobs played with the controller stand-in's keys: menu, stage select, settings,
    /// information, unlock and quit.
    /// </summary>
    [Collection("Game")]
    public class TitleTests
    {
        readonly GameFixture game;

        public TitleTests(GameFixture game)
        {
            this.game = game;
            // Each test starts on the title screen, wherever the one before left the game.
            game.Do(() => Task.change(TaskTitle.Instance));
            game.Step(2);
        }

        string Mode { get { return game.Do(() => GameFixture.Field<object>(TaskTitle.Instance, "titleMode").ToString()); } }
        int MenuCursor { get { return game.Do(() => GameFixture.Field<int>(TaskTitle.Instance, "menuCursor")); } }

        void ToMenu()
        {
            Assert.Equal("Title", Mode);
            game.Press(Keys.Z);
            Assert.True(game.StepUntil(() => Mode == "Menu", 10));
        }

        void Choose(int item)
        {
            while (MenuCursor != item) game.Press(Keys.Down);
            game.Press(Keys.Z);
        }

        [Fact]
        public void MenuWrapsOffersUnlockAndGoesBack()
        {
            ToMenu();
            game.Press(Keys.Up);
            // A trial has a fifth item, Unlock Full Game; from the top the cursor wraps to it.
            Assert.Equal(4, MenuCursor);
            game.Press(Keys.Down);
            Assert.Equal(0, MenuCursor);
            Choose(4);
            Assert.Equal("PleaseSignedIn", Mode);
            game.Press(Keys.Z);
            Assert.Equal("Menu", Mode);
            game.Press(Keys.X);
            Assert.Equal("Title", Mode);
        }

        /// <summary>The level and stage that TaskGame2 started.</summary>
        int[] StartedStage()
        {
            return game.Do(() => new[] { GameFixture.Field<int>(TaskGame2.Instance, "dispStageLevel"), GameFixture.Field<int>(TaskGame2.Instance, "dispStageIndex") });
        }

        int Vibration { get { return game.Do(() => GameFixture.Field<int>(TaskTitle.Instance, "vibrationCount")); } }

        [Fact]
        public void StageSelectStartsTheChosenStageAndRefusesLockedOnes()
        {
            // TaskGame2 holds another stage, and the cursor starts on the first one.
            game.Do(() => { TaskGame2.Instance.SetStage(2, 5); MyGame.Instance.gameInfo = new GameInfo(); });
            ToMenu();
            Choose(0);
            Assert.Equal("Select", Mode);
            // Intermediate's first stage is open by progress, but the trial locks every level from
            // it on: the cursor shakes.
            game.Press(Keys.Down);
            game.Press(Keys.Down);
            game.Press(Keys.Z);
            Assert.Equal("Select", Mode);
            Assert.True(Vibration > 20);
            Assert.True(game.StepUntil(() => Vibration == 0, 40));
            // Beginner's second stage is locked until its first is cleared.
            game.Press(Keys.Up);
            game.Press(Keys.Right);
            game.Press(Keys.Z);
            Assert.Equal("Select", Mode);
            Assert.True(Vibration > 20);
            game.Press(Keys.Up);
            game.Press(Keys.Z);
            Assert.True(game.StepUntil(() => game.CurrentTask == TaskGame2.Instance, 60));
            Assert.Equal(new[] { 0, 1 }, StartedStage());
        }

        [Fact]
        public void FirstPressLoadsTheSaveAndTheStageSelectOpensOnTheSavedStage()
        {
            var saving = new StorageManager();
            saving.targetData = new GameInfo { currentLevel = 1, currentStage = 3 };
            saving.targetData.clearStage[1] = 2;
            Assert.True(saving.SaveGameInfo(false));
            // A new session: the first press at the title loads the save.
            game.Do(() => { TaskGame2.Instance.SetStage(2, 5); MyGame.Instance.gameInfo = new GameInfo(); MyGame.Instance.storageManager.isFirstSelect = true; });

            game.Press(Keys.Z);
            Assert.True(game.StepUntil(() => Mode == "Menu", 60));
            Choose(0);
            Assert.Equal("Select", Mode);
            game.Press(Keys.Z);
            Assert.True(game.StepUntil(() => game.CurrentTask == TaskGame2.Instance, 60));
            Assert.Equal(new[] { 1, 3 }, StartedStage());
        }

        [Fact]
        public void SettingsKeepVolumesInRangeAndSaveOnLeaving()
        {
            ToMenu();
            Choose(1);
            Assert.Equal("Settings", Mode);
            game.Do(() => { MyGame.Instance.gameInfo.bgmVolume = 9; MyGame.Instance.gameInfo.seVolume = 1; });
            game.Press(Keys.Right);
            game.Press(Keys.Right);
            Assert.Equal(10, MyGame.Instance.gameInfo.bgmVolume);
            game.Press(Keys.Down);
            game.Press(Keys.Left);
            game.Press(Keys.Left);
            Assert.Equal(0, MyGame.Instance.gameInfo.seVolume);

            // Load from Storage with no saved file says so.
            string saved = Path.Combine(game.StorageFolder, "SELMETRO SAVE DATA", "SaveData.txt");
            if (File.Exists(saved)) File.Delete(saved);
            game.Press(Keys.Down);
            game.Press(Keys.Z);
            Assert.True(game.StepUntil(() => Mode == "StorageDispError", 10));
            Assert.Equal(MessageTable.storageFileNotFound, game.Do(() => GameFixture.Field<string>(TaskTitle.Instance, "storageErrorMessage")));
            game.Press(Keys.Z);
            Assert.Equal("Settings", Mode);

            game.Press(Keys.X);
            Assert.True(game.StepUntil(() => Mode == "Menu", 30));
            Assert.True(SpinWaitForFile(saved));
            Assert.Contains("<bgmVolume>10</bgmVolume>", File.ReadAllText(saved));
        }

        static bool SpinWaitForFile(string path)
        {
            return System.Threading.SpinWait.SpinUntil(() => File.Exists(path), 5000);
        }

        [Fact]
        public void InformationShowsHelpAndCredits()
        {
            ToMenu();
            Choose(2);
            Assert.Equal("Info", Mode);
            game.Press(Keys.Z);
            Assert.Equal("Help", Mode);
            game.Press(Keys.X);
            Assert.Equal("Info", Mode);
            game.Press(Keys.Down);
            game.Press(Keys.Z);
            Assert.Equal("Credits", Mode);
        }

        [Fact]
        public void QuitFadesOutAndEndsTheGame()
        {
            bool exited = false;
            // The test keeps the game running for the others by cancelling the exit it asks for.
            game.Do(() => MyGame.Instance.Exiting += (s, e) => { exited = true; e.Cancel = true; });
            ToMenu();
            Choose(3);
            Assert.Equal("ToExit", Mode);
            game.Step(15);
            Assert.True(SceneGraph.Instance.fade < -0.4f);
            game.Step(20);
            Assert.True(exited);
        }
    }
}
