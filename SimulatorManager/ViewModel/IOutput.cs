using SimulatorManager.DAL;

namespace SimulatorManager.ViewModel
{
    /// <summary>
    /// define behaviors for all output types 
    /// </summary>
    public interface IOutput
    {
        /// <summary>
        /// Held as text. Each output type interprets it.
        /// </summary>
        string UpdateRate { get; set; }
        string TemplateDetail { get; }
        void Open();
        void Close();
        void Send(message dataObj);
    }
}
