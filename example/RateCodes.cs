using Welririx.Core.Business;

namespace Acme.Billing
{
    /// <summary>
    /// Another product's component class for its code table RateCodes (owner Acme, family
    /// Billing): not a standard code definition, so the manager does not open a grid for it.
    /// </summary>
    [CodeDefinition(IsStandardCodeDefinition = false)]
    public class RateCodes : IComponentCode
    {
    }
}
