namespace Ixritec.ApplicationLayer.Infrastructure.Printing
{
    /// <summary>
    /// Parameter passed to the print engine, taken from the business layer's.
    /// </summary>
    public class PrintEngineParameter
    {
        internal PrintEngineParameter(BusinessLayer.Infrastructure.Printing.PrintEngineParameter parameter)
        {
            Name = parameter.Name;
            Value = parameter.Value;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }
    }
}
