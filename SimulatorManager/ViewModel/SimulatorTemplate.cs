/*
 * Defines a simulator template: a time window, one output channel with its settings, and the
 * chosen message definitions, saved and loaded as XML. MessageDef pairs a definition id with a
 * name and a selection flag used only on screen. SimulatorTemplate stores timestamps as DateTime
 * but exposes them as minute-precision strings, bounds the end by the start and by a retrieved
 * limit, and writes and reads its XML by hand. ReadXml restores the output mode first, then builds
 * the matching output view model through CreateOutputObject before filling its settings, so the
 * element order it reads must match WriteXml.
 */
namespace SimulatorManager.ViewModel
{
   using NLog;
   using System;
   using System.Collections.ObjectModel;
   using System.ComponentModel;
   using System.Xml;
   using System.Xml.Schema;
   using System.Xml.Serialization;

   /// <summary>
   /// Used both as a bindable list item and as XML content. IsSelected is not serialized, and
   /// ReadXml creates each definition unselected.
   /// </summary>
   [Serializable()]
   public class MessageDef: INotifyPropertyChanged
   {
      public event PropertyChangedEventHandler PropertyChanged;

      private bool _isSelected = false;
      /// <summary>
      /// Parameterless constructor for serializers; it leaves the id and name at their defaults.
      /// </summary>
      public MessageDef()
      {
      }
      public MessageDef(Guid id, string name)
      {
         IsSelected = false;

         MessageDefinitionID = id;
         MessageDefinitionName = name;
      }

      [XmlIgnore]
      public bool IsSelected
      {
         get
         {
            return _isSelected;
         }
         set
         {
            _isSelected = value;
            RaisePropertyChanged("IsSelected");
         }
      }
      /// <summary>
      /// These element names match the ones SimulatorTemplate.WriteXml writes by hand for each
      /// definition.
      /// </summary>
      [XmlElement("ID")]
      public Guid MessageDefinitionID { get; set; }

      [XmlElement("Name")]
      public string MessageDefinitionName { get; set; }

      public void RaisePropertyChanged(string propertyName)
      {
         if (this.PropertyChanged != null)
         {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
         }
      }
   }

   public class SimulatorTemplate:INotifyPropertyChanged, IXmlSerializable
   {
      /// <summary>
      /// Definitions included in the template. ReadXml appends to this collection without clearing
      /// it, and TemplateDetail lists their names.
      /// </summary>
      public ObservableCollection<MessageDef>   SelectedMessageDefSets { get; set; }

      private IOutput                           _outputVM;
      /// <summary>
      /// All three times start at construction. The third is the upper limit for the end and is
      /// never written to XML.
      /// </summary>
      private DateTime                          _timeStamp_start = DateTime.Now;
      private DateTime _timestamp_end = DateTime.Now;
      private DateTime                          _retrievedfromDBTimestamp_End = DateTime.Now;
      public string Timestamp_Start
      {
         get
         {
            // The format drops seconds and below, so a value set as 10:15:42 reads back as 10:15.
            return _timeStamp_start.ToString("yyyy-MM-dd HH:mm");
         }
         set
         {
            _timeStamp_start = DateTime.Parse(value);
            RaisePropertyChanged("Timestamp_Start");
         }
      }
      public string Timestamp_End
      {
         get
         {
            return _timestamp_end.ToString("yyyy-MM-dd HH:mm");
         }
         set
         {
            // The end is accepted only when it lies after the start and no later than
            // RetrievedfromDBTimestamp_End. Otherwise it is ignored without notification. For
            // example, with start 10:00 and limit 12:00, 11:00 and 12:00 are taken, while 10:00 is
            // not.
            if ((DateTime.Parse(value) <= _retrievedfromDBTimestamp_End)
               &&
                (DateTime.Parse(value)>DateTime.Parse(Timestamp_Start)))
            {
               _timestamp_end = DateTime.Parse(value);
               RaisePropertyChanged("Timestamp_End");
            }
         }
      }

      public string RetrievedfromDBTimestamp_End
      {
         get
         {
            return _retrievedfromDBTimestamp_End.ToString("yyyy-MM-dd HH:mm");
         }
         set
         {
            // The limit is set first, so the same value can then pass the end check. The end
            // changes only if it also lies after the start. No notification is raised for the
            // limit itself.
            _retrievedfromDBTimestamp_End = DateTime.Parse(value);
            this.Timestamp_End = value;
         }
      }

      private EnumOutputMode _outputMode = EnumOutputMode.OUTPUTMODE_NULL;
      /// <summary>
      /// The setter raises no notification and does not replace OutputVM; only ReadXml, through
      /// CreateOutputObject, builds an output from the mode.
      /// </summary>
      public EnumOutputMode OutputMode
      {
         get
         {
            return _outputMode;
         }
         set
         {
            _outputMode = value;
         }
      }
      public IOutput OutputVM
      {
         get
         {
            return _outputVM;
         }
         set
         {
            _outputVM = value;
            RaisePropertyChanged("OutputVM");
         }
      }

      public Guid TemplateID { get; set; }

      public SimulatorTemplate()
      {
         this.SelectedMessageDefSets = new ObservableCollection<MessageDef>();
      }

      public string TemplateDetail
      {
         get
         {
            // Each name is followed by two spaces, so names "A" and "B" give "A  B  " on the line
            // after the output's own summary.
            string definitions = string.Empty;
            foreach (var msgDef in this.SelectedMessageDefSets)
            {
               definitions += string.Format("{0}  ", msgDef.MessageDefinitionName);
            }
            return string.Format("{0}\r\n{1}", this.OutputVM.TemplateDetail, definitions);
         }
      }

      private string    _rawDataToView;
      public string RawDataToView
      {
         get
         {
            return _rawDataToView;
         }
         set
         {
            _rawDataToView = value;
            RaisePropertyChanged("RawDataToView");
         }
      }

      private bool   _isSelected = false;
      public bool IsSelected
      {
         get
         {
            return _isSelected;
         }
         set
         {
            _isSelected = value;
            RaisePropertyChanged("IsSelected");
         }
      }

      public event PropertyChangedEventHandler PropertyChanged;
      public void RaisePropertyChanged(string propertyName)
      {
         if (this.PropertyChanged != null)
         {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
         }
      }

      public System.Xml.Schema.XmlSchema GetSchema()
      {
         // Returns null, as IXmlSerializable expects; the layout is defined by ReadXml and
         // WriteXml.
         return null;
      }

      private void CreateOutputObject()
      {
         // Any mode without a case, including OUTPUTMODE_NULL, leaves no output. The field is set
         // directly, so no OutputVM notification is raised.
         switch (OutputMode)
         {
         case EnumOutputMode.OUTPUTMODE_COMPORT:
            _outputVM = new OutputComPortViewModel();
            break;
         case EnumOutputMode.OUTPUTMODE_DATAHUB:
            _outputVM = new OutputDataHubViewModel();
            break;
         case EnumOutputMode.OUTPUTMODE_TCPSOCKET:
            _outputVM = new OutputTCPSocketViewModel();
            break;
         case EnumOutputMode.OUTPUTMODE_UDPSOCKET:
            _outputVM = new OutputUDPSocketViewModel();
            break;
         default:
            _outputVM = null;
            break;
         }

      }

      private static NLog.Logger _logger = LogManager.GetCurrentClassLogger();

      public void ReadXml(XmlReader reader)
      {
         try
         {
            // Moves past the start tag of the element that wraps the template to its first child.
            reader.Read();

            Timestamp_Start = reader.ReadElementString("Timestamp_Start");
            // The end is checked against the start just read and against the retrieval limit,
            // which the file does not hold. An end later than the time this object was created is
            // therefore ignored.
            Timestamp_End = reader.ReadElementString("Timestamp_End");

            // An unrecognized mode text leaves OutputMode unchanged (OUTPUTMODE_NULL for a new
            // object), so no output is created and no settings are read.
            string strMode = reader.ReadElementString("OutputMode");
            if (strMode == EnumOutputMode.OUTPUTMODE_COMPORT.ToString())
            {
               OutputMode = EnumOutputMode.OUTPUTMODE_COMPORT;
            }
            else if (strMode == EnumOutputMode.OUTPUTMODE_TCPSOCKET.ToString())
            {
               OutputMode = EnumOutputMode.OUTPUTMODE_TCPSOCKET;
            }
            else if (strMode == EnumOutputMode.OUTPUTMODE_UDPSOCKET.ToString())
            {
               OutputMode = EnumOutputMode.OUTPUTMODE_UDPSOCKET;
            }
            else if (strMode == EnumOutputMode.OUTPUTMODE_DATAHUB.ToString())
            {
               OutputMode = EnumOutputMode.OUTPUTMODE_DATAHUB;
            }

            // With no output mode the settings element is empty and has no end element.
            bool noSettings = reader.IsEmptyElement;
            // The empty check has to come before this call, because the call moves past the tag.
            reader.ReadStartElement("OutputSetting");

            CreateOutputObject();

            Guid Id = Guid.Empty;
            switch (this.OutputMode)
            {
            // Each case reads its elements in exactly the order WriteXml writes them.
            // ReadElementString consumes elements in sequence and throws when a name does not
            // match.
            case EnumOutputMode.OUTPUTMODE_COMPORT:
               _outputVM.UpdateRate = reader.ReadElementString("UpdateRate");
               (_outputVM as OutputComPortViewModel).ComPort = reader.ReadElementString("ComPort");
               (_outputVM as OutputComPortViewModel).BaudRate = reader.ReadElementString("BaudRate");
               (_outputVM as OutputComPortViewModel).DataBits = reader.ReadElementString("DataBits");
               (_outputVM as OutputComPortViewModel).Parity = reader.ReadElementString("Parity");
               (_outputVM as OutputComPortViewModel).StopBits = reader.ReadElementString("StopBits");
               (_outputVM as OutputComPortViewModel).HandShake = reader.ReadElementString("HandShake");
               break;

            case EnumOutputMode.OUTPUTMODE_DATAHUB:
               _outputVM.UpdateRate = reader.ReadElementString("UpdateRate");
               (_outputVM as OutputDataHubViewModel).URL = reader.ReadElementString("URL");
               (_outputVM as OutputDataHubViewModel).Port = reader.ReadElementString("Port");
               break;
            case EnumOutputMode.OUTPUTMODE_TCPSOCKET:
               _outputVM.UpdateRate = reader.ReadElementString("UpdateRate");
               (_outputVM as OutputTCPSocketViewModel).Port = reader.ReadElementString("Port");
               break;
            case EnumOutputMode.OUTPUTMODE_UDPSOCKET:
               String udpType = reader.ReadElementString("UDP");
               // Any text other than "Broadcast" selects multicast. IPAddress is present only for
               // multicast, between UpdateRate and Port, and it passes through the validating
               // IpText setter.
               if (udpType == "Broadcast")
                  (_outputVM as OutputUDPSocketViewModel).CurrentUDP = OutputUDPSocketViewModel.UDP.Broadcast;
               else
                  (_outputVM as OutputUDPSocketViewModel).CurrentUDP = OutputUDPSocketViewModel.UDP.Multicast;


               _outputVM.UpdateRate = reader.ReadElementString("UpdateRate");
               if (udpType == "Multicast")
                  (_outputVM as OutputUDPSocketViewModel).IpText = reader.ReadElementString("IPAddress");

               (_outputVM as OutputUDPSocketViewModel).Port = reader.ReadElementString("Port");
               break;
            }

            if (!noSettings) reader.ReadEndElement();

            reader.ReadStartElement("MessageDefCollection");
            // Reads MessageDef children until the collection's closing tag. MoveToContent skips
            // whitespace, so the loop test sees the next element or the end tag.
            while (!(reader.NodeType == XmlNodeType.EndElement))
            {
               reader.ReadStartElement("MessageDef");
               Id = Guid.Empty;
               // An ID that is not a GUID yields Guid.Empty instead of an error.
               Guid.TryParse(reader.ReadElementString("ID"), out Id);
               string Name = reader.ReadElementString("Name");
               var msgdef = new MessageDef(Id, Name);
               this.SelectedMessageDefSets.Add(msgdef);
               reader.ReadEndElement();
               reader.MoveToContent();
            }
            reader.ReadEndElement();

            reader.Close();
         }
         catch (System.Xml.XmlException ReadEx)
         {
             // Only XML errors are caught here; values read before the error stay applied to this
             // object.
             _logger.Error(ReadEx, "SimulatorTemplate::ReadXml");
         }

      }

      public void WriteXml(XmlWriter writer)
      {
         try
         {
            writer.WriteElementString("Timestamp_Start", Timestamp_Start);
            writer.WriteElementString("Timestamp_End", Timestamp_End);
            // The mode is written by its enum name, which is the text ReadXml compares against.
            writer.WriteElementString("OutputMode", OutputMode.ToString());

            // With OUTPUTMODE_NULL no case matches, so the element is written with no content, and
            // ReadXml detects it as an empty element.
            writer.WriteStartElement("OutputSetting");
            switch (this.OutputMode)
            {
            case EnumOutputMode.OUTPUTMODE_COMPORT:
               writer.WriteElementString("UpdateRate", _outputVM.UpdateRate);
               writer.WriteElementString("ComPort", (_outputVM as OutputComPortViewModel).ComPort);
               writer.WriteElementString("BaudRate", (_outputVM as OutputComPortViewModel).BaudRate);
               writer.WriteElementString("DataBits", (_outputVM as OutputComPortViewModel).DataBits);
               writer.WriteElementString("Parity", (_outputVM as OutputComPortViewModel).Parity);
               writer.WriteElementString("StopBits", (_outputVM as OutputComPortViewModel).StopBits);
               writer.WriteElementString("HandShake", (_outputVM as OutputComPortViewModel).HandShake);
               break;
            case EnumOutputMode.OUTPUTMODE_DATAHUB:
               writer.WriteElementString("UpdateRate", _outputVM.UpdateRate);
               writer.WriteElementString("URL", (_outputVM as OutputDataHubViewModel).URL);
               writer.WriteElementString("Port", (_outputVM as OutputDataHubViewModel).Port);
               break;
            case EnumOutputMode.OUTPUTMODE_TCPSOCKET:
               writer.WriteElementString("UpdateRate", _outputVM.UpdateRate);
               writer.WriteElementString("Port", (_outputVM as OutputTCPSocketViewModel).Port);
               break;
            case EnumOutputMode.OUTPUTMODE_UDPSOCKET:
               // This gives "Broadcast" or "Multicast", the texts ReadXml tests.
               string type = (_outputVM as OutputUDPSocketViewModel).CurrentUDP.ToString();
               writer.WriteElementString("UDP", type);
               writer.WriteElementString("UpdateRate", _outputVM.UpdateRate);
               if (type == "Multicast")
                  writer.WriteElementString("IPAddress", (_outputVM as OutputUDPSocketViewModel).IpText);

               writer.WriteElementString("Port", (_outputVM as OutputUDPSocketViewModel).Port);
               break;
            }
            writer.WriteEndElement();

            writer.WriteStartElement("MessageDefCollection");
            // Only the id and the name are written; the selection flag is left out.
            foreach (MessageDef msgdef in this.SelectedMessageDefSets)
            {
               writer.WriteStartElement("MessageDef");

               writer.WriteElementString("ID", msgdef.MessageDefinitionID.ToString());

               writer.WriteElementString("Name", msgdef.MessageDefinitionName);

               writer.WriteEndElement();
            }

            writer.WriteEndElement();
         }
         catch (System.Xml.XmlException WriteEx)
         {
             _logger.Error(WriteEx, "SimulatorTemplate::WriteXml");
         }
      }
   }
}
