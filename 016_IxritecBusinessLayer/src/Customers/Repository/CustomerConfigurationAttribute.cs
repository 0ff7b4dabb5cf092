/*
 * Holds the fixed string values for customer configuration attributes: three user scopes (the
 * logged user, any user of the same sales team, any user) and names for percentage, days left,
 * color, start and end.
 */
namespace Ixritec.BusinessLayer.Customers.Repository
{
  internal class CustomerConfigurationAttribute
  {
    internal const string LoggedUserValue = "LoggedUser";
    internal const string AnyUserFromSameSalesTeamValue = "AnyUserFromSameSalesTeam";
    internal const string AnyUserValue = "AnyUser";
    internal const string PercentageValue = "Percentage";
    internal const string DaysLeftValue = "DaysLeft";
    internal const string ColorValue = "Color";
    internal const string StartValue = "Start";
    internal const string EndValue = "End";
  }
}
