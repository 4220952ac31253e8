/*
 * Sends simulator messages to a hub service through a DataProvider and holds the connection
 * settings a user edits. Open builds the provider from URL and Port and connects. Send forwards
 * each message's value, timestamp and definition id, and counts it in MessagesSent. Close drops
 * the provider. The settings properties raise change notifications, and TemplateDetail sums them
 * up as text.
 */
namespace SimulatorManager.ViewModel
{
   using NLog;
   using CALLAREL.DataManager.Client.Provider;
   using System;
   using System.Windows;

   public class OutputDataHubViewModel : OutputViewModelBase, IOutput
   {
      private string _updateRate;
      private string url;
      private string _port;

      private NLog.Logger   _logger = LogManager.GetCurrentClassLogger();

      public OutputDataHubViewModel()
      {
         UpdateRate = "1000";
         Port = "49582";
         URL = @"https://localhost";
      }

      public string UpdateRate
      {
         get
         {
            return _updateRate;
         }
         set
         {
            _updateRate = value;
            RaisePropertyChanged("UpdateRate");
         }
      }
      public string TemplateDetail
      {
         get
         {
            // Built from the fields on each read; setting URL, Port or UpdateRate raises no
            // notification for this property.
            return string.Format("DateHub: URL = {0}  Port:{1}/Update Rate: {2} Milliseconds", url, _port, _updateRate);
         }
      }

      public string URL
      {
         get
         {
            return url;
         }
         set
         {
            url = value;
            RaisePropertyChanged("URL");
         }
      }
      public string Port
      {
         get
         {
            return _port;
         }
         set
         {
            _port = value;
            RaisePropertyChanged("Port");
         }
      }

      private DataProvider dataHubProvider;
      public DataProvider DataHubProvide
      {
         get
         {
            return this.dataHubProvider;
         }
         set
         {
            this.dataHubProvider = value;
            RaisePropertyChanged("DataHubProvide");
         }
      }

      public async void Open()
      {
         try
         {
            // The endpoint joins URL and Port with a colon, so the default Port adds ":49582"
            // after the URL. The field is assigned directly, so no DataHubProvide change is
            // raised. Because the method is async void, the caller resumes at the first await, and
            // a connect failure is only logged here.
            this.dataHubProvider = new DataProvider(URL+":"+Port, "DataHub");
            await this.dataHubProvider.Connect();
         }
         catch (Exception ex)
         {
            _logger.Error(ex, "OutputDataHubViewModel::Open() - Error connect to '{0}' URL='{1}'  PORT='{2}'.", this.DataHubProvide?.HubName, URL, Port);
         }
      }

      public void Close()
      {
         this.dataHubProvider = null;
      }

      public void Send(DAL.message dataObj)
      {
         try
         {
            // With no provider, before Open or after Close, this call throws; the catch logs it
            // and MessagesSent is not incremented.
            DataHubProvide.InvokeObservation(dataObj.message_value,  dataObj.timestamp, dataObj.message_definition_id, false);
            MessagesSent++;
         }
         catch (Exception e)
         {
            _logger.Error(e, "OutputDataHubViewModel::Send() - Error send data to '{0}' URL='{1}'  PORT='{2}'.", this.DataHubProvide?.HubName, URL, Port);
         }
      }
   }
}
