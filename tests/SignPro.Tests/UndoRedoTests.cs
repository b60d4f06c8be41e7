using System.Collections.Generic;
using Ixnetec.SignPro.Services.UndoRedoService;
using Xunit;

namespace SignPro.Tests
{
    public class UndoRedoTests
    {
        [Fact]
        public void UndoAndRedoReplayTheStepsInOrder()
        {
            var log = new List<string>();
            var service = new UndoRedoService();
            service.AddAction(new UndoRedoAction(() => log.Add("undo 1"), () => log.Add("redo 1")));
            service.AddAction(new UndoRedoAction(() => log.Add("undo 2"), () => log.Add("redo 2")));

            service.Undo();
            service.Undo();
            service.Redo();

            // Undo runs the newest step first. Redo replays only the last step undone.
            Assert.Equal(new[] { "undo 2", "undo 1", "redo 1" }, log);
            // Step 2 stays undone and step 1 is redone, so each stack still holds one step.
            Assert.False(service.IsUndoEmpty());
            Assert.False(service.IsRedoEmpty());
        }

        [Fact]
        public void ANewStepAfterAnUndoDropsTheStepsThatCouldBeRedone()
        {
            var log = new List<string>();
            var service = new UndoRedoService();
            service.AddAction(new UndoRedoAction(() => log.Add("undo 1"), () => log.Add("redo 1")));
            service.Undo();
            service.AddAction(new UndoRedoAction(() => log.Add("undo 2"), () => log.Add("redo 2")));

            // With the redo stack emptied by the new step, Redo does nothing.
            service.Redo();

            Assert.Equal(new[] { "undo 1" }, log);
            Assert.True(service.IsRedoEmpty());
        }

        [Fact]
        public void AStepWithoutRedoIsDroppedOnceUndone()
        {
            var service = new UndoRedoService();
            // The step has an undo only, so once undone it cannot be redone.
            service.AddAction(new UndoRedoAction(() => { }));

            service.Undo();

            Assert.True(service.IsUndoEmpty());
            Assert.True(service.IsRedoEmpty());
        }

        [Fact]
        public void HistoryKeepsOnlyTheLastTenSteps()
        {
            var undone = new List<int>();
            var service = new UndoRedoService();
            // Eleven steps go in, one more than the history keeps.
            for (int i = 1; i <= 11; i++)
            {
                int step = i;
                service.AddAction(new UndoRedoAction(() => undone.Add(step)));
            }

            for (int i = 0; i < 11; i++)
            {
                service.Undo();
            }

            // Step 1 was dropped, so only ten of the eleven undos run.
            Assert.Equal(new[] { 11, 10, 9, 8, 7, 6, 5, 4, 3, 2 }, undone);
        }
    }
}
