/*
 * Backs a window that either creates a new simulator template for a ship or saves changes to an
 * existing one. The caller sets SelectedShip, GetOrCreateTemplate and ThisTemplate.
 * GetMessageDefinitionsCommand then fills AllMessageDefSets from the repository for that ship and
 * start time; in create mode it also copies the repository's end time into both end-timestamp
 * fields. SetEndTimestampCommand caps the edited end time at that copied value, and
 * OutputModeCommand attaches an output view model. SaveCommand collects the ticked definitions,
 * serializes ThisTemplate to XML and inserts or updates a row through the repository. CloseCommand
 * clears the shared state before closing the window.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using NLog;
using SimulatorManager.DAL;
using SimulatorManager.Model;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;

namespace SimulatorManager.ViewModel
{
    public class TemplateViewModel : ViewModelBase
    {
        /// <summary>
        /// Used both to read and to write. ExecuteFindMessageDefinitions calls
        /// GetMessageDefiniteionInfo and then reads the repository's AllMessageDefSets and
        /// EndDateTime, so those properties hold results left behind by that call.
        /// </summary>
        private TemplateRepository _repo = new TemplateRepository();
        /// <summary>
        /// Master list bound to the view; the IsSelected flags on these items are what ExecuteSave
        /// turns into the template's selected definitions.
        /// </summary>
        private ObservableCollection<MessageDef> _allMessageDefSets = new ObservableCollection<MessageDef>();
        /// <summary>
        /// The object that ExecuteSave serializes whole into the template XML.
        /// </summary>
        private SimulatorTemplate _thisTemplate = new SimulatorTemplate();
        private ShipDef _selectedShip;
        /// <summary>
        /// Starts false and becomes true once definitions have been fetched or the end time has
        /// been set; ExecuteClose resets it to false.
        /// </summary>
        private bool _enableTimestampEnd = false;
        /// <summary>
        /// Cleared when the template is replaced or the output mode changes, and set only after the
        /// repository reports a successful save.
        /// </summary>
        private bool _isSaved = false;
        private static NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        private RelayCommand<Window> _closeCommand;
        private RelayCommand<string> _outputModeCommand;
        private RelayCommand _saveCommand;
        private RelayCommand _getMessageDefinitionsCommand;
        private RelayCommand _setEndTimestampCommand;
        private string _winTitleText = string.Empty;

        public TemplateViewModel()
        {
        }

        public TemplateRepository Repo
        {
            get { return _repo; }
            set { _repo = value; }
        }

        public ObservableCollection<MessageDef> AllMessageDefSets
        {
            get { return _allMessageDefSets; }
            set
            {
                _allMessageDefSets = value;
                RaisePropertyChanged("AllMessageDefSets");
            }
        }

        public SimulatorTemplate ThisTemplate
        {
            get { return _thisTemplate; }
            set
            {
                _thisTemplate = value;
                IsSaved = false;
                RaisePropertyChanged("ThisTemplate");
            }
        }

        public bool EnableTimestampEnd
        {
            get
            {
                return _enableTimestampEnd;
            }
            set
            {
                _enableTimestampEnd = value;
                RaisePropertyChanged("EnableTimestampEnd");
            }
        }

        public bool IsSaved
        {
            get { return _isSaved; }
            set
            {
                _isSaved = value;
            }
        }

        public ShipDef SelectedShip
        {
            get { return _selectedShip; }
            set
            {
                _selectedShip = value;
                // The title is built from the ship name and written to the backing field, so no
                // WinTitleText change notification is raised here. Assigning null throws, because
                // ShipName is read.
                _winTitleText = string.Format("CALLAREL Simulator - Create Template for SHIP '{0}'", _selectedShip.ShipName);
            }
        }

        public string WinTitleText
        {
            get { return _winTitleText; }
            set
            {
                _winTitleText = value;
                RaisePropertyChanged("WinTitleText");
            }
        }

        /// <summary>
        /// Chooses the insert or update branch in ExecuteSave. It also decides whether
        /// ExecuteFindMessageDefinitions overwrites the end timestamps.
        /// </summary>
        public EnumWindowOperationMode GetOrCreateTemplate { get; set; }

        #region relay commands

        /// <summary>
        /// Each command is created on first access and cached, so every binding shares one
        /// instance. All of their can-execute checks return true.
        /// </summary>
        public RelayCommand<Window> CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    _closeCommand = new RelayCommand<Window>(ExecuteClose, CanClose);
                }

                return _closeCommand;
            }
        }

        public RelayCommand<string> OutputModeCommand
        {
            get
            {
                if (_outputModeCommand == null)
                {
                    _outputModeCommand = new RelayCommand<string>(ExecuteOutputModeSelection, CanExecuteOutputModeCommand);
                }

                return _outputModeCommand;
            }
        }

        public RelayCommand SaveCommand
        {
            get
            {
                return _saveCommand
                    ?? (_saveCommand = new RelayCommand(
                                          () =>
                                          {
                                              ExecuteSave();
                                          },
                                          () =>
                                          {
                                              return canSave();
                                          }));
            }
        }

        public RelayCommand GetMessageDefinitionsCommand
        {
            get
            {
                return _getMessageDefinitionsCommand
                    ?? (_getMessageDefinitionsCommand = new RelayCommand(
                                          () =>
                                          {
                                              ExecuteFindMessageDefinitions();
                                          },
                                          () =>
                                          {
                                              return canGetMessageDefinitions();
                                          }));
            }
        }

        public RelayCommand SetEndTimestampCommand
        {
            get
            {
                return _setEndTimestampCommand
                    ?? (_setEndTimestampCommand = new RelayCommand(
                                          () =>
                                          {
                                              ExecuteSetEndTimestampCommand();
                                          },
                                          () =>
                                          {
                                              return canSetEndTimestampCommand();
                                          }));
            }
        }
        #endregion

        #region "Helpers"

        /// <summary>
        /// Flags each saved selection of the template, and every master-list item whose
        /// MessageDefinitionID matches one of them, by comparing each pair. Example: saved IDs {3,
        /// 7} against a master list of {1, 3, 5, 7} selects items 3 and 7. Call it after
        /// AllMessageDefSets is loaded; otherwise only the template's own items get flagged.
        /// </summary>
        public void LoadSelectedTemplateMsgDefiniteionItems()
        {
            try
            {
                foreach (MessageDef item in ThisTemplate.SelectedMessageDefSets)
                {
                    item.IsSelected = true;
                    
                    foreach (MessageDef itemSource in AllMessageDefSets)
                    {
                        if(item.MessageDefinitionID == itemSource.MessageDefinitionID)
                        {
                            itemSource.IsSelected = true;
                        }
                    }
                }
            }
            catch (FormatException ex)
            {
                // Only FormatException is caught and logged; any other exception reaches the
                // caller.
                _logger.Error(ex, "TemplateViewModel::LoadSelectedTemplateMsgDefiniteionItems");
            }
        }

        /// <summary>
        /// Unticks the whole master list. ExecuteSave calls it after a successful save so the next
        /// template starts with nothing selected.
        /// </summary>
        public void ResetSelectedIndexOfMsgDefiniteionList()
        {
            foreach (MessageDef item in AllMessageDefSets)
            {
                if(item.IsSelected == true)
                {
                    item.IsSelected = false;
                }
            }
        }
        #endregion

        #region command executions

        /// <summary>
        /// Clears the selections, the master list, the output mode and both flags before closing,
        /// so later use of this view model starts empty. A null window makes the command do
        /// nothing.
        /// </summary>
        private void ExecuteClose(Window window)
        {
            if (window != null)
            {
                ThisTemplate.SelectedMessageDefSets.Clear();
                AllMessageDefSets.Clear();
                ThisTemplate.OutputMode = EnumOutputMode.OUTPUTMODE_NULL;
                EnableTimestampEnd = false;
                IsSaved = false;
                window.Close();
            }
        }

        private bool CanClose(Window arg)
        {
            return true;
        }

        /// <summary>
        /// The argument is matched against enum member names. For example, "OUTPUTMODE_TCPSOCKET"
        /// sets TCP mode and resolves the TCP output view model from the service locator. A name
        /// that matches nothing leaves the mode and OutputVM unchanged but still marks the template
        /// unsaved.
        /// </summary>
        private void ExecuteOutputModeSelection(string name)
        {
            if (name == EnumOutputMode.OUTPUTMODE_COMPORT.ToString())
            {
                ThisTemplate.OutputMode = EnumOutputMode.OUTPUTMODE_COMPORT;
                ThisTemplate.OutputVM = CommonServiceLocator.ServiceLocator.Current.GetInstance<OutputComPortViewModel>();
            }
            else if (name == EnumOutputMode.OUTPUTMODE_TCPSOCKET.ToString())
            {
                ThisTemplate.OutputMode = EnumOutputMode.OUTPUTMODE_TCPSOCKET;
                ThisTemplate.OutputVM = CommonServiceLocator.ServiceLocator.Current.GetInstance<OutputTCPSocketViewModel>();
            }
            else if (name == EnumOutputMode.OUTPUTMODE_UDPSOCKET.ToString())
            {
                ThisTemplate.OutputMode = EnumOutputMode.OUTPUTMODE_UDPSOCKET;
                ThisTemplate.OutputVM = CommonServiceLocator.ServiceLocator.Current.GetInstance<OutputUDPSocketViewModel>();
            }
            else if (name == EnumOutputMode.OUTPUTMODE_DATAHUB.ToString())
            {
                ThisTemplate.OutputMode = EnumOutputMode.OUTPUTMODE_DATAHUB;
                ThisTemplate.OutputVM = CommonServiceLocator.ServiceLocator.Current.GetInstance<OutputDataHubViewModel>();
            }
            IsSaved = false;
            // Makes bound controls query the save command's can-execute state again.
            SaveCommand.RaiseCanExecuteChanged();
        }

        private bool CanExecuteOutputModeCommand(string arg)
        {
            return true;
        }

        private void ExecuteSave()
        {
            int result = 0;
            try
            {
                // The selection is rebuilt from the ticks before any check, so even a save that
                // stops early leaves SelectedMessageDefSets matching the current ticks.
                ThisTemplate.SelectedMessageDefSets.Clear();
                foreach (MessageDef item in AllMessageDefSets)
                {
                    if(item.IsSelected == true)
                    {
                        ThisTemplate.SelectedMessageDefSets.Add(item);
                    }
                }

                if(ThisTemplate.OutputMode == EnumOutputMode.OUTPUTMODE_NULL)
                {
                    MessageBox.Show("Output mode is not selected.");
                    return;
                }
                if(ThisTemplate.SelectedMessageDefSets.Count <= 0)
                {
                    MessageBox.Show("You have to select at least one Message Definition to save.");
                    return;
                }

                // The create branch builds a new row with a fresh GUID. It names the row from the
                // ship code and that GUID; ship code "ABC" gives "ABC-" followed by the GUID.
                if (GetOrCreateTemplate == EnumWindowOperationMode.CREATETEMPLATE)
                {                    
                    template aTemplate = new template();
                    aTemplate.ship_id = SelectedShip.ShipID;
                    aTemplate.template_type_id =6;
                    aTemplate.template_id = Guid.NewGuid();
                    aTemplate.template_name = string.Format("{0}-{1}", SelectedShip.ShipCode, aTemplate.template_id);
                    // DateTime.Today is local time with the time part set to midnight, so only the
                    // date is recorded.
                    aTemplate.last_used_date = DateTime.Today;

                    // Serialize Template
                    XmlWriterSettings settings = new XmlWriterSettings();
                    // Omitting the declaration, and mapping the empty prefix to the empty
                    // namespace, keeps the XML declaration and the default xsi/xsd namespace
                    // attributes out of the stored XML.
                    settings.OmitXmlDeclaration = true;
                    XmlSerializer serializer = new XmlSerializer(typeof(SimulatorTemplate));
                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    ns.Add("", "");

                    StringWriter stringWriter = new StringWriter();
                    XmlWriter xmlWriter = XmlWriter.Create(stringWriter, settings);
                    serializer.Serialize(xmlWriter, _thisTemplate, ns);
                    aTemplate.template_xml = stringWriter.ToString();
                    xmlWriter.Close();
                    
                    result = _repo.CreateTemplate(aTemplate);
                    // The repository reports failure as 0, and any nonzero value is taken as
                    // success. Exceptions land in the outer catch, which logs and shows them.
                    if (result == 0)
                        MessageBox.Show("Failed to create new template.  Try again or click Close to exit.");
                    else
                    {
                        IsSaved = true;
                        // The ticks are cleared, but ThisTemplate itself is kept. A further create
                        // therefore serializes the same template object under a new GUID.
                        ResetSelectedIndexOfMsgDefiniteionList();
                        MessageBox.Show("Saved successfully. Continue to create template(s) or click Close to exit.");
                    }
                }
                else
                {
                    // Save changes
                    // Serialize Template
                    XmlWriterSettings settings = new XmlWriterSettings();
                    // Unlike the create branch, no namespace override is passed, so this XML keeps
                    // the serializer's default namespace declarations on the root element.
                    settings.OmitXmlDeclaration = true;
                    XmlSerializer serializer = new XmlSerializer(typeof(SimulatorTemplate));

                    StringWriter stringWriter = new StringWriter();
                    XmlWriter xmlWriter = XmlWriter.Create(stringWriter, settings);
                    serializer.Serialize(xmlWriter, _thisTemplate);

                    // The row is identified by ThisTemplate.TemplateID, and its last-used date is
                    // set to today's date.
                    result = _repo.SaveTemplate(ThisTemplate.TemplateID, DateTime.Today, stringWriter.ToString());
                    // 0 or -1 (the template's row is gone) is a failure.
                    if (result <= 0)
                        MessageBox.Show("Failed to save changes to the existing template.");
                    else
                    {
                        IsSaved = true;
                        ResetSelectedIndexOfMsgDefiniteionList();
                        MessageBox.Show("Saved successfully.  Continue or click Close to exit.");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "TemplateViewModel::ExecuteSave");
                MessageBox.Show(ex.Message);
            }
        }

        private bool canSave()
        {
            return true;
        }

        private void ExecuteFindMessageDefinitions()
        {
            try
            {
                // DateTime.Parse uses the current culture; a null or unparsable Timestamp_Start
                // throws before the repository is queried. The catch logs that error and shows it.
                _repo.GetMessageDefiniteionInfo(SelectedShip.ShipID, DateTime.Parse(ThisTemplate.Timestamp_Start));
                // Assigning through the property raises a change notification so the view rebinds
                // to the new list.
                AllMessageDefSets = _repo.AllMessageDefSets;

                if (GetOrCreateTemplate == EnumWindowOperationMode.CREATETEMPLATE)
                {
                    // Both fields are stored as strings formatted in the current culture. The
                    // second one is the upper bound that ExecuteSetEndTimestampCommand enforces.
                    // In update mode, both keep whatever values the loaded template had.
                    ThisTemplate.Timestamp_End = _repo.EndDateTime.ToString();
                    ThisTemplate.RetrievedfromDBTimestamp_End = _repo.EndDateTime.ToString();
                }
                EnableTimestampEnd = true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "TemplateViewModel::ExecuteFindMessageDefinitions");
                MessageBox.Show(ex.Message);
            }
        }

        private bool canGetMessageDefinitions()
        {
            return true;
        }

        /// <summary>
        /// Caps the edited end time at the value the repository returned. An end time one hour
        /// later than the retrieved one is replaced by it, while an earlier or equal end time
        /// stays. Either string failing to parse is caught, logged and shown.
        /// </summary>
        private void ExecuteSetEndTimestampCommand()
        {
            try
            {
                if (DateTime.Parse(ThisTemplate.Timestamp_End) > DateTime.Parse(ThisTemplate.RetrievedfromDBTimestamp_End))
                {
                    ThisTemplate.Timestamp_End = ThisTemplate.RetrievedfromDBTimestamp_End;
                }
                EnableTimestampEnd = true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "TemplateViewModel::ExecuteSetEndTimestampCommand");
                MessageBox.Show(ex.Message);
            }

        }

        private bool canSetEndTimestampCommand()
        {
            return true;
        }

        #endregion

    }
}
