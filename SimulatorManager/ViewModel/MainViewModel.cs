using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Xml.Serialization;

using System.Threading;

using SimulatorManager.Model;
using SimulatorManager.Properties;
using SimulatorManager.Views;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CommonServiceLocator;

using NLog;


namespace SimulatorManager.ViewModel
{
    public class MainViewModel : ViewModelBase
    {
        #region Data Members
        private Logger _logger = LogManager.GetCurrentClassLogger();

        private ShipDef _selectedShip;
        private TemplateRepository _repo = new TemplateRepository();
        private ObservableCollection<ShipDef> _shipDefSets;
        private ObservableCollection<SimulatorTemplate> _templateList = new ObservableCollection<SimulatorTemplate>();
        private ObservableCollection<SimulatorTemplate> _selectedTemplates = new ObservableCollection<SimulatorTemplate>();
        private bool _enableTemplateDataGrid;

        private bool _isRunning = false;
        /// <summary>
        /// Both stay null until the first start.
        /// </summary>
        private Collection<Thread> ThreadCollection = null;
        private Collection<CancellationTokenSource> cancelTokenSourceCollection = null;

        private DateTime? _simulationStart = null;
        private DateTime? _simulationEnd = null;
        /// <summary>
        /// Null values mean no run has finished since the last start.
        /// </summary>
        private long? _messagesSent = null;
        private TimeSpan? _runTime = null;
        private double? _messageRate = null;

        #endregion

        #region Constructor
        public MainViewModel()
        {
            // The grid stays disabled until a ship's templates are loaded.
            EnableTemplateDataGrid = false;
        }
        #endregion

        #region TemplateRepository
        /// <summary>
        /// Purpose: Provides communication through to the DB Context EF
        /// </summary>
        public TemplateRepository Repo
        {
            get { return _repo; }
            set { _repo = value; }
        }
        #endregion

        #region Ship Selection data
        /// <summary>
        /// Purpose: Maintains the selected ship, by user and used for 
        /// context of sim templates.
        /// </summary>
        public ShipDef SelectedShip
        {
            get { return _selectedShip; }
            set 
            { 
                // value must not be null, because ShipCode is read straight away.
                _selectedShip = value;

                // Save user settings
                if (value.ShipCode != Settings.Default.CurrentShip)
                {
                    Settings.Default.CurrentShip = value.ShipCode;
                    Settings.Default.Save();
                }

                // Every assignment reloads templates, even when the same ship is set again.
                executeGetTemplates();
                RaisePropertyChanged("SelectedShip");
            }
        }

        /// <summary>
        /// Purpose: Collection of ships available for simulation. 
        /// </summary>
        public ObservableCollection<ShipDef> ShipDefSets
        {
            get 
            { 
                // Loaded once on first access. After that the collection is never re-read from the
                // repository.
                if(_shipDefSets == null)
                {
                    _shipDefSets = _repo.ShipDefSets;
                    // If no ship is saved, or the saved code matches no ship, SelectedShip stays
                    // unset and no templates load.
                    if(Settings.Default.CurrentShip != string.Empty)
                    {
                        foreach (ShipDef ship in _shipDefSets)
                        {
                            if(ship.ShipCode == Settings.Default.CurrentShip)
                            {
                                // Going through the setter also loads that ship's templates.
                                // Settings are not saved again because the code already matches.
                                SelectedShip = ship;
                                break;
                            }
                        }
                    }
                }
                return _shipDefSets; 
            }
        }
        #endregion

        #region Templates for Simulator
        /// <summary>
        /// Purpose: Provides the UI with target ship based, on user's
        /// choice, access to all templates available in the DB for the target ship.
        /// </summary>
        public ObservableCollection<SimulatorTemplate> TemplateList
        {
            get { return _templateList; }
            set
            {
                _templateList = value;
                RaisePropertyChanged("TemplateList");
            }
        }
        #endregion

        #region Selected Templates
        public ObservableCollection<SimulatorTemplate> SelectedTemplates
        {
            get { return _selectedTemplates; }
            set
            {
                _selectedTemplates = value;
                RaisePropertyChanged("SelectedTemplates");
            }
        }
        #endregion

        #region UI logic 
        public bool EnableTemplateDataGrid
        {
            get { return _enableTemplateDataGrid; }
            set
            {
                _enableTemplateDataGrid = value;
                RaisePropertyChanged("EnableTemplateDataGrid");
            }
        }   

        /// <summary>
        /// Purpose: Logic of select or deselect all templates in DataGrid UI.
        /// </summary>
        public bool SelectOrDeselectAll
        {
            set 
            {
                // Applies to every loaded template. It is set-only, so binding can write but never
                // read it.
                foreach (SimulatorTemplate temp in TemplateList)
                {
                    temp.IsSelected = value;
                }
            }
        }
        #endregion

        public bool IsRunning
        {
            get { return _isRunning; }
            set
            {
                // Raises no PropertyChanged. It only refreshes the six commands' CanExecute
                // states, so any command added later must be added here too.
                _isRunning = value;
                this.StopSimulatorCommand.RaiseCanExecuteChanged();
                this.StartSimulatorCommand.RaiseCanExecuteChanged();
                this.GetTemplatesCommand.RaiseCanExecuteChanged();
                this.DeleteTemplateCommand.RaiseCanExecuteChanged();
                this.CreateTemplateCommand.RaiseCanExecuteChanged();
                this.EditTemplateCommand.RaiseCanExecuteChanged();
            }
        }
        public DateTime? SimulationStart
        {
            get { return _simulationStart; }
            set 
            { 
                _simulationStart = value;
                RaisePropertyChanged("SimulationStart");
            }
        }

        public DateTime? SimulationEnd
        {
            get { return _simulationEnd; }
            set 
            { 
                _simulationEnd = value;
                RaisePropertyChanged("SimulationEnd");
            }
        }

        public long? MessagesSent
        {
            get { return _messagesSent; }
            set 
            { 
                _messagesSent = value;
                RaisePropertyChanged("MessagesSent");
            }
        }

        public TimeSpan? RunTime
        {
            get { return _runTime; }
            set 
            { 
                _runTime = value;
                RaisePropertyChanged("RunTime");
            }
        }

        public double? MessageRate
        {
            get { return _messageRate; }
            set 
            { 
                _messageRate = value;
                RaisePropertyChanged("MessageRate");
            }
        }
        

        #region Commands - Get, Delete, Add, Edit Templates & Simulation Start/End


        #region Command GetTemplatesCommand
        private RelayCommand _getTemplatesCommand;
        /// <summary>
        /// Purpose: Gets templates from DB. This command is tied to a required ship
        /// selection before allowing a ship's templates to be called.
        /// </summary>
        public RelayCommand GetTemplatesCommand
        {
            get
            {
                return _getTemplatesCommand
                    ?? (_getTemplatesCommand = new RelayCommand(
                    () =>
                    {
                        executeGetTemplates();
                    },
                    CanGetTemplates));
            }
        }
        public void executeGetTemplates()
        {
            try
            {
                // Cleared first, so on zero templates or on an error the list is left empty rather
                // than holding the previous ship's templates.
                TemplateList.Clear();
                // GetTemplates returns the count and fills AllTemplates. SelectedShip must be
                // non-null, otherwise the exception is caught and logged below.
                if (_repo.GetTemplates(SelectedShip.ShipID) > 0)
                {
                    // The grid stays disabled while loading. If deserialization throws part-way,
                    // the list keeps the templates added so far and the grid stays disabled.
                    this.EnableTemplateDataGrid = false;
                    XmlSerializer ser = new XmlSerializer(typeof(SimulatorTemplate));
                    foreach (DAL.template t in _repo.AllTemplates)
                    {
                        using (TextReader sr = new StringReader(t.template_xml))
                        {
                            SimulatorTemplate st = (SimulatorTemplate)ser.Deserialize(sr);
                            // Keeps the end timestamp as it was loaded, separate from any later
                            // edit of Timestamp_End.
                            st.RetrievedfromDBTimestamp_End = st.Timestamp_End;
                            // The ID comes from the database row, not from the XML, and replaces
                            // whatever the XML held. Delete and edit rely on it.
                            st.TemplateID = t.template_id;

                            TemplateList.Add(st);
                        }
                    }
                    this.EnableTemplateDataGrid = true;
                }
                else
                {
                    this.EnableTemplateDataGrid = false;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "MainViewModel::executeGetTemplates");
            }
        }
        private bool CanGetTemplates()
        {
            return (!this._isRunning);
        }
        #endregion

        #region Command DeleteTemplateCommand
        private RelayCommand _deleteTemplateCommand;
        /// <summary>
        /// Purpose: Deletes selected template matching a user choice.
        /// </summary>
        public RelayCommand DeleteTemplateCommand
        {
            get
            {
                return _deleteTemplateCommand
                    ?? (_deleteTemplateCommand = new RelayCommand(
                    () =>
                    {
                        executeDeleteTemplate();
                    },
                    CanDeleteTemplate));
            }
        }
        private void executeDeleteTemplate()
        {
            try
            {
                // The selected items are copied first because TemplateList is modified after the
                // deletes.
                List<SimulatorTemplate> templateList = new List<SimulatorTemplate>();
                foreach (SimulatorTemplate st in TemplateList)
                {
                    if (st.IsSelected == true)
                    {
                        templateList.Add(st);
                    }
                }

                if (templateList.Count == 0)
                {
                    MessageBox.Show("You must select at least one template to delete.");
                    return;
                }

                int result = 0;
                // Templates are deleted one at a time, and each leaves the list once deleted. On
                // the first result of 0 the loop stops, and the rest stay in the list.
                foreach (SimulatorTemplate item in templateList)
                {
                    result = _repo.DeleteTemplate(item.TemplateID);

                    if (result == 0)
                    {
                        MessageBox.Show("Failed to delete template(s).");
                        return;
                    }
                    TemplateList.Remove(item);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "MainViewModel::executeDeleteTemplate");
            }
        }
        private bool CanDeleteTemplate()
        {
            return (!this._isRunning);
        }
        #endregion

        #region Command - Create Template from New Edit Window
        private RelayCommand _createTemplateCommand;
        /// <summary>
        /// Purpose: Submit a new template to the DB based on user selections.
        /// </summary>
        public RelayCommand CreateTemplateCommand
        {
            get
            {
                return _createTemplateCommand
                    ?? (_createTemplateCommand = new RelayCommand(
                    () =>
                    {
                        executeNewTemplateWindow();
                    },
                    CanCreateNewTemplate));
            }
        }
        private void executeNewTemplateWindow()
        {
            try
            {
               
                // SelectedShip must be set here, because its ShipName is read below; without one
                // the error is logged and no window opens.
                TemplateViewModel createTemplateViewModel = ServiceLocator.Current.GetInstance<TemplateViewModel>();

                // Preload the ship selection to the Create New Template Window
                createTemplateViewModel.SelectedShip = this.SelectedShip;
                createTemplateViewModel.GetOrCreateTemplate = EnumWindowOperationMode.CREATETEMPLATE;
                // The dialog shares this repository, so its writes are visible to the refresh that
                // follows.
                createTemplateViewModel.Repo = this._repo;

                TemplateView viewWindow = new TemplateView();
                viewWindow.dtEndTimestamp.IsEnabled = false;
                viewWindow.Title = string.Format("CALLAREL Simulator - Create Template for '{0}'", SelectedShip.ShipName);
                // ShowDialog blocks until the window closes, so the refresh below sees what the
                // dialog saved.
                viewWindow.ShowDialog();

                // call the getTemplatesComamnd to refresh the View
                executeGetTemplates();

            }
            catch (Exception ex)
            {
                _logger.Error(ex, "MainViewModel::executeNewTemplateWindow - Error to open the CreateTemplate window dialog.");
            }
        }
        private bool CanCreateNewTemplate()
        {
            return (!this._isRunning);
        }
        #endregion

        #region Command - Edit Template 
        private RelayCommand _editTemplateCommand;
        public RelayCommand EditTemplateCommand
        {
            get
            {
                return _editTemplateCommand
                    ?? (_editTemplateCommand = new RelayCommand(
                    () =>
                    {
                        executeEditTemplate();
                    },
                    canEditTemplate));
            }
        }
        /// <summary>
        /// Purpose: Execute the template's Edit Mode in a separate Window
        /// </summary>
        /// 
        /// This event does a lot:
        /// 1. It get the selected template's 'message id's to be used populate the data grid message type observable list.
        /// 2. It loads the selected template observable list being used by the Template Visible data grid.
        /// 3. It loads the span and interval range selected by the user.
        /// 4. Edit MessageDefinitionSelections from Output List UI.
        private void executeEditTemplate()
        {
            try
            {
                SimulatorTemplate templateForWork = null;

                // Make sure Only one record select only
                int knt = 0;
                // templateForWork ends as the last selected item, but it is only used when exactly
                // one is selected.
                foreach (SimulatorTemplate item in TemplateList)
                {
                    if (item.IsSelected == true)
                    {
                        templateForWork = item;
                        knt++;
                    }
                }

                if ((SelectedShip != null) && (knt == 1))
                {
                    // Create the Edit Template Window;
                    TemplateViewModel templateWindowVM = ServiceLocator.Current.GetInstance<TemplateViewModel>();
                    // If no view model is returned, the window still opens without the template
                    // being loaded into it.
                    if (templateWindowVM != null)
                    {
                        // View
                        templateWindowVM.Repo = this._repo;
                        templateWindowVM.SelectedShip = this.SelectedShip;
                        templateWindowVM.GetOrCreateTemplate = EnumWindowOperationMode.EDITTEMPLATE;
                        templateWindowVM.ThisTemplate = templateForWork;

                        // all to ensure UI shows data and data is loaded
                        templateWindowVM.GetMessageDefinitionsCommand.Execute(null);
                        // Runs after the message definitions are fetched, because it applies the
                        // template's selections to that loaded list.
                        templateWindowVM.LoadSelectedTemplateMsgDefiniteionItems();
                    }

                    TemplateView editTemplateView = new TemplateView();

                    // ensure only template editing no the rest
                    editTemplateView.OutputRBPanel.Visibility = Visibility.Hidden;
                    editTemplateView.OutputContent.Visibility = Visibility.Hidden;
                    editTemplateView.OutputLabel.Visibility = Visibility.Hidden;
                    // Output, timestamps and Go are disabled so that only the template's content
                    // can be changed here.
                    editTemplateView.dtStartTimestamp.IsEnabled = false;
                    editTemplateView.dtEndTimestamp.IsEnabled = false;
                    editTemplateView.btnGo.IsEnabled = false;       
                    editTemplateView.Title = string.Format("CALLAREL Simulator - Edit Template for '{0}'", SelectedShip.ShipName);

                    editTemplateView.ShowDialog();

                    // call the getTemplatesComamnd to refresh the View
                    executeGetTemplates();
                }
                else
                {
                    MessageBox.Show("You must select a ship and ONE template to continue.");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "MainViewModel::executeEditTemplate.");
            }
        }
        private bool canEditTemplate()
        {
            return (!this._isRunning);
        }
        #endregion

        #region Command - Simulation - Start
        private RelayCommand _startSimulatorCommand;
        /// <summary>
        /// Purpose: Start the simulation from the selected templates and generates a 
        /// simulated data feed.
        /// </summary>
        public RelayCommand StartSimulatorCommand
        {
            get
            {
                return _startSimulatorCommand
                    ?? (_startSimulatorCommand = new RelayCommand(
                    () =>
                    {
                        executeStartSimulator();
                    },
                    canStartSimulator));
            }
        }
        private void executeStartSimulator()
        {
            try
            {

                // Rebuilt from the IsSelected flags on each start.
                SelectedTemplates.Clear();

                // Generated Simultor data
                foreach (SimulatorTemplate item in TemplateList)
                {
                    if (item.IsSelected == true)
                        SelectedTemplates.Add(item);
                }

                if (SelectedTemplates.Count == 0)
                {
                    MessageBox.Show("You must select at least one template to start simulator.");
                    return;
                }

                // We cannot get this far if nothing is in SelectedTemplates

                // Propagate the properties before attempting to set the simulator Properties. 
                SimulationStart = DateTime.UtcNow;
                SimulationEnd = null;
                MessagesSent = null;
                RunTime = null;
                MessageRate = null;

                // Reset before the threads start so the count covers only this run.
                OutputViewModelBase.MessagesSent = 0;     // Reset messages sent to a fresh counter
                // Set before any thread starts, so Start, Get, Create, Edit and Delete are
                // disabled while threads are being launched.
                this.IsRunning = true;      // This will invoke the can execute commands, re-enabling Stop Simulator and Disable Others

                // Fresh collections are made on every start. Stop can only run while IsRunning is
                // true, so it never sees them before they exist.
                ThreadCollection = new ObservableCollection<Thread>();
                cancelTokenSourceCollection = new ObservableCollection<CancellationTokenSource>();


                foreach (SimulatorTemplate template in SelectedTemplates)
                {
                    // Open the template's output
                    template.OutputVM.Open();

                    // One thread per selected message definition per template; for example, 2
                    // templates with 3 definitions each start 6 threads and 6 token sources.
                    foreach (MessageDef msgItem in template.SelectedMessageDefSets)
                    {
                        CancellationTokenSource cancelSource = new CancellationTokenSource();

                        // Threading
                        QueueManager rawQueue = new QueueManager(template);    // will be managed by thread
                        // create the thread object passing it the simulator operation method and start it
                        Thread rawDataThread = new Thread(() => rawQueue.SimulatorDataOperation(msgItem.MessageDefinitionID, cancelSource.Token));
                        rawDataThread.Start();

                        ThreadCollection.Add(rawDataThread);        // Hold these threads in a collection for ease of management!
                        // Threads and token sources are added in pairs, so both collections always
                        // hold the same number of items for one run.
                        cancelTokenSourceCollection.Add(cancelSource);
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.Error(ex, "MainViewModel::executeStartSimulator.");
            }
        }
        private bool canStartSimulator()
        {
            return (!this.IsRunning);
        }

        #endregion

        #region Command - Simulation - Stop
        private RelayCommand _stopSimulatorCommand;
        /// <summary>
        /// Purpose: Stops the simulator main threads and their sub threads, effectively
        /// stopping simulation.
        /// </summary>
        public RelayCommand StopSimulatorCommand
        {
            get
            {
                return _stopSimulatorCommand
                    ?? (_stopSimulatorCommand = new RelayCommand(
                    () =>
                    {
                        // First close out the output data grid(s)
                        foreach (SimulatorTemplate item in SelectedTemplates)
                        {
                            // Each output opened in executeStartSimulator is closed here, once per
                            // selected template.
                            item.OutputVM.Close();
                            item.RawDataToView = string.Empty;
                        }
                        // The next start rebuilds SelectedTemplates from the IsSelected flags, so
                        // clearing it here loses nothing.
                        SelectedTemplates.Clear();

                        // Signal to cancel he threads, but not enough, must do an Abort()
                        foreach (CancellationTokenSource tokenSource in cancelTokenSourceCollection)
                        {
                            // Cancelling first lets any thread that checks its token leave on its
                            // own before Abort is called on it.
                            tokenSource.Cancel();
                        }

                        cancelTokenSourceCollection.Clear();

                        try
                        {
                            // Stop using the threads object
                            foreach (Thread currentThread in ThreadCollection)
                            {
                                // ThreadCollection is cleared only if every Abort call returns
                                // normally.
                                currentThread.Abort();
                            }
                            
                            // Clear the collection;
                            ThreadCollection.Clear();
                        }
                        catch(ThreadAbortException tae)
                        {
                            _logger.Error(tae, "MainViewModel::StopSimulatorCommand");
                        }
                        finally
                        {
                            // This sits in finally so the commands are re-enabled and the run
                            // summary is recorded whatever happens in the abort loop.
                            IsRunning = false;      // This will invoke the can execute commands, re-enabling Start Simulator and Disable Stop

                            SimulationEnd = DateTime.UtcNow;             // Message End Time registering
                            // The static counter is shared by every output and was reset to 0 at
                            // start, so this is the total for the run across all templates.
                            MessagesSent = OutputViewModelBase.MessagesSent;     // Capture the messages sent during this run

                            // Subtracting two DateTime? values gives a TimeSpan?. SimulationStart
                            // is always set at start, so the result is non-null here; for example,
                            // 10:00:00 to 10:01:30 UTC gives 90 seconds.
                            RunTime = SimulationEnd - SimulationStart;
                            // MessagesSent (long?) divided by a double gives a double?, which is
                            // null only if MessagesSent is null. For example, 1200 messages over
                            // 90 seconds gives about 13.3 per second. A zero-second run gives
                            // Infinity, or NaN if nothing was sent.
                            MessageRate = MessagesSent / RunTime.Value.TotalSeconds;
                        }

                    },
                    canStopSimulator));
            }
        }

        private bool canStopSimulator()
        {
            // Can only stop simulator if something is already running!
            return (this.IsRunning);
        }
        #endregion

        #endregion



    }
}
