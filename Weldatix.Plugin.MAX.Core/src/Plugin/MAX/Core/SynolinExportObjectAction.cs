using System;
using System.Windows;

using Autodesk.Max;
using UiViewModels;
using UiViewModels.Actions;

namespace Weldatix.Plugin.MAX.Core
{
    /// <summary>
    /// Action description.
    /// </summary>
	public class SynolinExportObjectAction : CuiActionCommandAdapter
	{
		#region Action Methods
		/// <summary>
		/// The ActionText that appears in the Customize User Interface dialog box. 
		/// </summary>
        public override string ActionText
        {
            get
            {
                // Reuses InternalActionText so the Customize dialog and the UI show the same
                // label.
                return InternalActionText;
            }
		}

		/// <summary>
		/// The Category that appears in the Customize User Interface dialog box. 
		/// </summary>
        public override string Category
        {
            get
            {
                return InternalCategory;
            }
		}

		/// <summary>
        /// Invoked when the action ID is called. Implement the operational 
        /// part of your action here. 
        /// </summary>
        /// <param name="parameter">The parameter (Reserved for future use)</param>
		public override void Execute(object parameter)
		{
            // The empty-path test matches the scene action and the proxy. A null path does not
            // match it and reaches Export.
            if (Exporter.Instance.SynolinPath == "")
            {
                IActionItem action = ActionManagerUtils.FindAction(Constants.actionUI);
                // If the action is not registered, nothing runs and nothing is exported.
                if (action != null)
                {
                    action.Execute();
                }
            }
            else
            {
                // False is the only difference from the scene action's Execute, which passes true.
                Exporter.Instance.Export(false);
            }
		}

		#endregion

		#region Properties
		/// <summary>
		/// The action text that appears within the UI.
		/// </summary>
        public override string InternalActionText
        {
            get
            {
                // The label differs from the scene action's, so both can be told apart within the
                // shared Utilities category.
                return Constants.programName + " Export Object";
            }
		}

		/// <summary>
		/// The action category that appears within the UI.
		/// </summary>
        public override string InternalCategory
        {
            get
            {
                return Constants.programName + " Utilities";
            }
		}
		#endregion
	}
}
