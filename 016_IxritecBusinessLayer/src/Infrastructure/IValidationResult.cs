/*
 * Minimal validation result contract that exposes only whether validation passed.
 */
namespace Ixritec.BusinessLayer.Infrastructure
{
    public interface IValidationResult
    {
        bool IsValid { get; }
    }
}
