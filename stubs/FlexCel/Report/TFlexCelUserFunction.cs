// Stand-in for FlexCel.Report.TFlexCelUserFunction: a function a template calls as <#Name(arg1;arg2)>.
namespace FlexCel.Report
{
    public abstract class TFlexCelUserFunction
    {
        public abstract object Evaluate(object[] parameters);
    }
}
