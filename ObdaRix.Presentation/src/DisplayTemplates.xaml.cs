/*
 * A WinUI resource dictionary whose entries come from its paired XAML markup.
 */
namespace ObdaRix.Presentation
{
    /// <summary>
    /// DisplayTemplates
    /// </summary>
    public sealed partial class DisplayTemplates : global::Microsoft.UI.Xaml.ResourceDictionary
    {
        public DisplayTemplates()
        {
            // Without this call the dictionary stays empty when created from code.
            this.InitializeComponent();
        }
    }
}
