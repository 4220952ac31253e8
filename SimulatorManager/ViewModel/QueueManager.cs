using System;
using System.Threading;
using NLog;
using SimulatorManager.DAL;
using SimulatorManager.Model;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;

namespace SimulatorManager.ViewModel
{
    internal class QueueManager
    {
        /// <summary>
        /// The page size the repository uses; a result smaller than this is taken to mean the
        /// window is exhausted.
        /// </summary>
        internal const int MESSAGE_BATCH = 6000;
        private const string NO_DATA = "(NO DATA)";

        private readonly TemplateRepository _templateRepository = new TemplateRepository();
        private readonly SimulatorTemplate _template = null;
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        public QueueManager(SimulatorTemplate template)
        {
            _template = template;
        }

        //Retrieves the messages from mapping.messages then sets up and sends them
        public void SimulatorDataOperation(Guid deviceId, CancellationToken cancelSourceToken)
        {
            try
            {
                message dataObj;
                ObservableCollection<message> messages;
                ConcurrentQueue<message> queue = new ConcurrentQueue<message>();
                int timesToRetrieveData = 0;


                while (!cancelSourceToken.IsCancellationRequested)
                {
                    // timesToRetrieveData acts as a page index: 0 for the first 6000 messages, 1
                    // for the next, and so on.
                    messages = GetQueueRawData(deviceId, timesToRetrieveData);

                    if (messages.Count > 0)
                    {
                        //a partial batch restarts retrieval from the beginning
                        if (messages.Count < MESSAGE_BATCH) { timesToRetrieveData = -1; }

                        // then we end up adding a 1 so it's zero when we run again
                        timesToRetrieveData++;

                        //load the messages queue
                        foreach (message msg in messages)
                        {
                            queue.Enqueue(msg);
                        }

                        //try to get the data from the queue
                        while (!cancelSourceToken.IsCancellationRequested && queue.TryDequeue(out dataObj))
                        {
                            // Cancellation is checked before each message, so none is sent after
                            // cancel.
                            _template.OutputVM.Send(dataObj);
                            _template.RawDataToView = dataObj.message_value;
                            Thread.Sleep(int.Parse(_template.OutputVM.UpdateRate));
                        }
                    }
                    // An empty page after full ones means the window was used up: start again.
                    else if (timesToRetrieveData > 0) { timesToRetrieveData = 0; }
                    else
                    {
                        // An empty result, including a repository failure which GetQueueRawData
                        // turns into an empty list, sends one marker and ends the loop.
                        dataObj = new message();
                        dataObj.message_definition_id = Guid.Empty;
                        dataObj.message_value = NO_DATA;
                        dataObj.timestamp = DateTime.Now;
                        _template.OutputVM.Send(dataObj);
                        _template.RawDataToView = NO_DATA;
                        break;
                    }

                }
            }
            catch (Exception exc)
            {
                _logger.Error(exc, "QueueManager::SimulatorDataOperation() - Error");
            }
        }

        //Retrieves the messages from mapping.messages 
        private ObservableCollection<message> GetQueueRawData(Guid deviceId, int timesToRetrieveData)
        {
            ObservableCollection<message> messages = new ObservableCollection<message>();
            try
            {
                // The window bounds are parsed from text on every page, so a malformed timestamp
                // fails each call and ends the replay.
                messages = _templateRepository.GetMessages(deviceId, DateTime.Parse(_template.Timestamp_Start), DateTime.Parse(_template.Timestamp_End), timesToRetrieveData);
            }
            catch (Exception exc)
            {
                _logger.Error(exc, "QueueManager::GetQueueRawData() - Repository error");
            }
            return messages;
        }

    }
}
