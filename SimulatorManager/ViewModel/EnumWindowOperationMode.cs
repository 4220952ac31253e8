/*
 * Tells a template window whether it is creating a template or editing one.
 */
namespace SimulatorManager.ViewModel
{
    public enum EnumWindowOperationMode
    {
        CREATETEMPLATE,
        EDITTEMPLATE
    }
}
