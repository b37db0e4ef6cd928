using System;
using System.IO.Compression;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

using Autodesk.Max;
using UiViewModels.Actions;
using UiViewModels.Actions.DockStates;

namespace Weldatix.Plugin.MAX.Core
{
    /// <summary>
    /// Action description.
    /// </summary>

    public class SynolinUIActionProxy : MarshalByRefObject
    {
        /// <summary>
        /// Included for remote access to the dockable content. This is the dockable content in the WPF world.
        /// </summary>
        /// <returns>The Type of the dockable content</returns>
        public static Type ContentType()
        {
            return typeof(SynolinUserControl);
        }

        /// <summary>
        /// Included for remote access to the dockable content. Create an instance of your WPF UserControl and it will appear in the UI!
        /// </summary>
        /// <returns>An instance of your dockable WPF UserControl</returns>
        public static object CreateDockableContent()
        {
            return new SynolinUserControl();
        }
    }

    public class SynolinUIAction: CuiDockableContentAdapter
    {
		#region ClassDesc2 Methods
        /// <summary>
        /// The Action Description - Required!
        /// </summary>
        public override string InternalCategory
        {
            get
            {
                return Constants.programName + " Utilities";
            }
		}
		#endregion
		#region Action Methods
		/// <summary>
        /// The ActionText that appears in the Customize User Interface dialog box - Required!
		/// </summary>
        public override string ActionText
        {
            get
            {
                return Constants.actionUI;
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
        /// The dockable content window title which should be the same as ActionText - Required!
        /// </summary>
        public override string WindowTitle
        {
            get
            {
                return Constants.actionUI;
            }
        }

        /// <summary>
        /// Whether or not the dockable content window is destroyed when closed.
        /// </summary>
        public override bool DestroyOnClose
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Included for remote access to the dockable content. This is the dockable content in the WPF world - Required!
        /// </summary>
        public override Type ContentType
        {
            get
            {
                return typeof(SynolinUserControl);
            }
        }

        /// <summary>
        /// Creates an instance of your dockable WPF UserControl and will appear in the UI - Required!
        /// </summary>
        public override object CreateDockableContent()
        {
            _view = new SynolinUserControl();
            return _view;
        }

		/// <summary>
		/// Dock locations allowed.
		/// <para>The constants are defined in the UiViewModels.Actions.DockStates.Dock enumeration.</para>
		/// <para>Implement this method to set the allowed dock locations.</para>
		/// </summary>
        public override Dock DockingModes
        {
			get
			{
				return (Dock.Left | Dock.Right | Dock.Bottom | Dock.Top);
			}
		}

        /// <summary>
        /// Indicates that the dockable content should replace the main content pane.
        /// </summary>
        public override bool IsMainContent
        {
            get
            {
                return true;
            }
        }
		#endregion

		#region Action Private Data
        private SynolinUserControl _view = new SynolinUserControl();
		#endregion
	}
}
