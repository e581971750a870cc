/*
 * Renames a detector through model.Execute, using a SetName action on a DetectorSelection. It then
 * checks what Undo and Redo restore by looking the detector up under each name. The default model
 * goes through a full undo and redo cycle. The model built with false is undone with Undo(false),
 * after which neither undo nor redo is left, and its linear scale settings must survive that undo.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using Xunit;

namespace Kaluza.Model.Tests
{
    /// <summary>
    /// Model actions on the action stack of BaseModel (part 006). The undoable model snapshots
    /// the analysis through the Serializer into its file cache; the model without serialized undo,
    /// as the batch activity makes it, keeps one snapshot in memory.
    /// </summary>
    public class UndoRedoTests
    {
        /// <summary>
        /// Looks up the first entry's detector by name. The tests expect null for a name the
        /// protocol does not hold.
        /// </summary>
        private static Detector Detector(AnalysisModel model, string name)
        {
            return model.Worklist[0].Protocol.Detectors[name];
        }

        [Fact]
        public void RenamingADetectorIsUndoneAndRedoneThroughTheSerializedSnapshots()
        {
            using (var model = new AnalysisModel())
            {
                model.Worklist.AddNew().Protocol.AddMeasurement("FL1");
                model.Execute(new SetName(new DetectorSelection(Detector(model, "FL1")), "CD4"));

                model.Undo();
                Assert.NotNull(Detector(model, "FL1"));
                Assert.Null(Detector(model, "CD4"));
                Assert.True(model.CanRedo());

                model.Redo();
                Assert.Null(Detector(model, "FL1"));
                Assert.NotNull(Detector(model, "CD4"));
                Assert.True(model.CanUndo());
                Assert.False(model.CanRedo());
            }
        }

        [Fact]
        public void RenamingADetectorIsUndoneFromTheInMemorySnapshot()
        {
            using (var model = new AnalysisModel(false))
            {
                model.Worklist.AddNew().Protocol.AddMeasurement("FL1");

                model.Execute(new SetName(new DetectorSelection(Detector(model, "FL1")), "CD4"));
                Assert.Null(Detector(model, "FL1"));
                Assert.NotNull(Detector(model, "CD4"));
                Assert.True(model.CanUndo());

                // Undo(false) restores the single in-memory snapshot. Afterwards CanRedo is false
                // as well, so this model offers no redo of the rename.
                model.Undo(false);
                Assert.NotNull(Detector(model, "FL1"));
                Assert.Null(Detector(model, "CD4"));
                Assert.False(model.CanUndo());
                Assert.False(model.CanRedo());
            }
        }

        [Fact]
        public void UndoFromTheInMemorySnapshotKeepsALinearScalesOffsetAndDisplayRange()
        {
            using (var model = new AnalysisModel(false))
            {
                Measurement fl1 = model.Worklist.AddNew().Protocol.AddMeasurement("FL1");
                var linear = (LinearScaleCoefficients)fl1.ScaleCoefficients[Scale.Linear];
                // Offset 10 and display range 200 are set before the rename, so the snapshot taken
                // for the action must carry them.
                linear.Offset = 10;
                linear.DisplayRange = 200;

                model.Execute(new SetName(new DetectorSelection(Detector(model, "FL1")), "CD4"));
                model.Undo(false);

                // The coefficients are looked up again through the model after the undo, rather
                // than through the earlier reference, so the checks read what the restored
                // analysis holds.
                linear = (LinearScaleCoefficients)model.Worklist[0].Protocol.Measurements["FL1"].ScaleCoefficients[Scale.Linear];
                Assert.Equal(10, linear.Offset);
                Assert.Equal(200, linear.DisplayRange);
            }
        }
    }
}
