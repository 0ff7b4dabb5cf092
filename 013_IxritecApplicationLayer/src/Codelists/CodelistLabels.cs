/*
 * Mutable struct holding label strings for two text, two integer, two decimal and twelve codelist
 * fields. Because it is a struct, assignment copies it, so setting a field on a copy leaves the
 * original unchanged. Unset fields stay null.
 */
namespace Ixritec.ApplicationLayer.Codelists
{
    internal struct CodelistLabels
    {
        internal string TextField1Label;
        internal string TextField2Label;

        internal string IntegerField1Label;
        internal string IntegerField2Label;

        internal string DecimalField1Label; 
        internal string DecimalField2Label;

        internal string Codelist1Label;
        internal string Codelist2Label;
        internal string Codelist3Label;
        internal string Codelist4Label;
        internal string Codelist5Label;
        internal string Codelist6Label;
        internal string Codelist7Label;
        internal string Codelist8Label;
        internal string Codelist9Label;
        internal string Codelist10Label;
        internal string Codelist11Label;
        internal string Codelist12Label;
    }
}
