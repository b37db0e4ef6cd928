using System;
using System.Windows;

using Autodesk.Max;
using UiViewModels;
using UiViewModels.Actions;

namespace Weldatix.Plugin.MAX.Core
{
    /// <summary>
    /// Action Proxy description.
    /// </summary>
    public class SynolinExportActionProxy : MarshalByRefObject
    {
        /// <summary>
        /// connect with external actions; this method can take
        /// paramenters.
        /// </summary>
        public static void Execute()
        {
            // Only an exactly empty path opens the Constants.actionUI action. A null path fails
            // this test and goes on to Export.
            if (Exporter.Instance.SynolinPath == "")
            {
                IActionItem action = ActionManagerUtils.FindAction(Constants.actionUI);
                if (action != null)
                {
                    action.Execute();
                }
            }
            else
            {
                // Passes true, the same flag the scene action uses.
                Exporter.Instance.Export(true);
            }
        }

        /// <summary>
        /// test method.
        /// </summary>
        public static string Test(object pars)
        {
            // A null argument throws NullReferenceException here.
            return (pars.ToString());
        }
    }
}
