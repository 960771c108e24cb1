using Microsoft.ManagementConsole;

namespace RalteNor
{
    /// <summary>
    /// The snap-in the console loads: one root node, shown by the DSM form view and its control.
    /// </summary>
    [SnapInSettings("{6F0D8A52-3B1E-4C77-9E25-8D4A1F6C2B90}", DisplayName = DataOntapDSMSnapIn.Name)]
    public class DataOntapDSMSnapIn : SnapIn
    {
        public const string Name = "Data ONTAP(R) DSM Management";

        public DataOntapDSMSnapIn()
        {
            RootNode = new DataOntapDSMStatusNode();
            RootNode.DisplayName = Name;

            FormViewDescription view = new FormViewDescription();
            view.DisplayName = Name;
            view.ViewType = typeof(DataOntapDSMFormView);
            view.ControlType = typeof(DataOntapDSMUserControl);
            RootNode.ViewDescriptions.Add(view);
        }
    }
}
