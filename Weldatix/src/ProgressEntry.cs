/*
 * Tracks the progress of one operation: a title, a description, details, and a value against a
 * maximum. It raises UpdateProgess whenever the value or text changes. Each update goes to this
 * entry's handlers first and then to the parent's entry, walking up the owner's Parent chain, with
 * the original owner passed as sender at every level. A handler that throws is logged and does not
 * stop the walk. Any update that fires the event needs an owner, because the walk reads
 * owner.Parent.
 */
using System;
using log4net;

namespace Weldatix
{
    public class ProgressEntry
    {
        protected static ILog log = LogManager.GetLogger("ShowProgressEntry");

        public string CurrentOperationTitle => currentOperationTitle; /// main parent title e.g: Finding divergences
        public virtual string CurrentOperationDescription { get; set; } = "";  /// fixed long description e.g: Searching divergences for Currency data series
        public virtual string CurrentOperationDetails { get; set; } = "";      /// changing long description e.g: IPassivaData

        protected IShowProgress owner;
        private string currentOperationTitle;
        /// <summary>
        /// Every set fires an update, even when the value is unchanged;
        /// InitCurrentOperationProgress sets the value without firing.
        /// </summary>
        public virtual int CurrentOperationProgress // 0-CurrentOperationProgressMax range value
        {
            get => currentOperationProgress; 
            set
            {
                currentOperationProgress = value;
                FireUpdateProgress();
            }
        }
        public virtual int CurrentOperationProgressMax { get; set; } = 1;

        public event EventHandler UpdateProgess;

        public ProgressUIType ProgressType { get; set; } = ProgressUIType.Popup;

        private int currentOperationProgress = 0;

        /// <summary>
        /// With the default maximum of 1, a progress of 1 or more counts as done; a maximum of 0
        /// counts as done from the start.
        /// </summary>
        public virtual bool Done
        {
            get
            {
                return CurrentOperationProgress >= CurrentOperationProgressMax;
            }
        }
        public ProgressEntry(IShowProgress owner, string operationTitle, int currentOperationProgressMax = 1)
        {
            this.owner = owner;
            currentOperationTitle = operationTitle;
            this.CurrentOperationProgressMax = currentOperationProgressMax;
        }

        /// <summary>
        /// Details are set first so that handlers fired by the progress setter already see the new
        /// text.
        /// </summary>
        public void SetProgressAndNextOperationDetails(int newProgressValue, string nextOperationDescription)
        {
            CurrentOperationDetails = nextOperationDescription;
            CurrentOperationProgress = newProgressValue;
        }

        public void IncrementProgressAndSetNextOperationDetails(string nextOperationDescription)
        {
            CurrentOperationDetails = nextOperationDescription;
            // Reads and writes through the property, so overrides apply and exactly one update
            // fires.
            CurrentOperationProgress++;
        }

        public void UpdateCurrentOperationDetails(string currentOperationDetails, bool fireUpdateProgress = true)
        {
            // Returns early without firing when the text is unchanged, unlike the progress setter.
            if (CurrentOperationDetails == currentOperationDetails)
                return;

            CurrentOperationDetails = currentOperationDetails;
            if (fireUpdateProgress)
                FireUpdateProgress();
        }

        public void UpdateCurrentOperationDescription(string currentOperationDescription, bool fireUpdateProgress = true)
        {
            if (CurrentOperationDescription == currentOperationDescription)
                return;

            CurrentOperationDescription = currentOperationDescription;
            if (fireUpdateProgress)
                FireUpdateProgress();
        }

        public void FireUpdateProgress()
        {
            OnUpdateProgress(this.owner);
        }

        /// this method will be used only for the new gui, when progress entrys are created without owners
        public void InitCurrentOperationProgress(int value)
        {
            // Writes the field directly, so no event fires and no owner is needed.
            currentOperationProgress = value;
        }
        
        protected virtual void OnUpdateProgress(IShowProgress sender)
        {
            try
            {
                _FireUpdateProgressEvent(sender);
            }
            catch(Exception e)
            {
                log.Error(e.ToString());
            }

            // Passes the first sender upward, so a parent's handlers learn which child changed.
            if (owner.Parent != null)
                owner.Parent.ProgressEntry.OnUpdateProgress(sender);
        }

        /// metoda aceasta exista pentru ca exista o situatie in care un obiect fireuieste
        /// un event progress ce contine event hadleri pentru elementele parinte (locatii in service manager, generatoare in backtest console)
        protected void _FireUpdateProgressEvent(IShowProgress sender)
        {
            if (UpdateProgess != null)
                UpdateProgess(sender, EventArgs.Empty);
        }
    }
}
