/*
 * Holds plan details: user limit, plan message, free flag and price.
 */
namespace ElroNex.DataObjects
{
    public class Subscription
    {
        public int MaxUserCount { get; set; }
        public string PlanMessage { get; set; }
        public bool IsFree { get; set; }
        public int Price { get; set; }
    }
}
