/*
 * Two-way choice, User or Customer, for what last answers follow; User is the zero default.
 */
namespace Ixritec.BusinessLayer.Configurations
{
    public enum LastAnswerFollow
    {
        User = 0,
        Customer = 1,
    }
}
