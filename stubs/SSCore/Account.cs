// Stand-in for SSCore.User.Account of the outside library SSCore (billing): always unpaid, no plan.
using System;

namespace SSCore.User
{
    public class Account
    {
        public static readonly Account Instance = new Account();

        public string PlanName { get; private set; }

        public DateTime? PlanExpires { get; private set; }
    }
}
