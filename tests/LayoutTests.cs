using System.Linq;
using System.Windows.Forms;
using Lornevia.EchoSounderViews.SounderViewForms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LayoutTests
{
    [Fact]
    public void EachViewOpensLaidOutFromItsResources()
    {
        Control[] views = { new EchogramForm(), new BiEchogramForm(), new BiEchogramGridForm(), new InterpretationForm(), new InterpretationControl() };
        foreach (Control view in views)
        {
            Assert.False(string.IsNullOrEmpty(view.Text));
            Assert.False(view.ClientSize.IsEmpty);
            Control button = view.Controls.Cast<Control>().First(c => c is Button);
            Assert.False(string.IsNullOrEmpty(button.Text));
            Assert.False(button.Size.IsEmpty);
            view.Dispose();
        }
    }
}
