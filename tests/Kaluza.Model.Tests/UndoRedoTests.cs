using SELRODEX.Kaluza.Model;
using Xunit;

namespace Kaluza.Model.Tests
{
    /// <summary>
    /// Model actions on the action stack of BaseModel (part 006). The undoable model snapshots
    /// through the Serializer, whose file cache creates its folder with the Win32 CreateDirectory
    /// that Mono lacks; the model without serialized undo, as the batch activity makes it, keeps
    /// one snapshot in memory and runs here.
    /// </summary>
    public class UndoRedoTests
    {
        private static Detector Detector(AnalysisModel model, string name)
        {
            return model.Worklist[0].Protocol.Detectors[name];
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

                model.Undo(false);
                Assert.NotNull(Detector(model, "FL1"));
                Assert.Null(Detector(model, "CD4"));
                Assert.False(model.CanUndo());
                Assert.False(model.CanRedo());
            }
        }
    }
}
