/*
 * License plan tiers numbered from 1, so the default value 0 matches no named plan.
 */
namespace Lantavia.Core.Enums
{
    public enum LicensePlan
    {
        Free = 1,
        Standard = 2,
        Accountant = 3,
        AccountantPlusCustomer = 4
    }
}
