/*
 * Unity component holding a credit balance, set from startingCredits in Awake. Spending succeeds
 * only when affordable, each service adds serviceReward, and Changed fires after every balance
 * update.
 */
using System;
using UnityEngine;

namespace IxriNo.Prototype.Delivery
{
    public sealed class CreditWallet : MonoBehaviour
    {
        [SerializeField, Min(0)] private int startingCredits = 60;
        [SerializeField, Min(0)] private int serviceReward = 25;

        public int Balance { get; private set; }
        public event Action Changed;

        private void Awake() => Balance = startingCredits;

        public bool TrySpend(int amount)
        {
            // Zero, negative or unaffordable amounts return false without firing Changed; with 60
            // credits, spending 70 fails.
            if (amount <= 0 || amount > Balance)
                return false;

            Balance -= amount;
            Changed?.Invoke();
            return true;
        }

        public void RewardService()
        {
            Balance += serviceReward;
            Changed?.Invoke();
        }
    }
}
