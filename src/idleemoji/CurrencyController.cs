using System;

namespace idleemoji
{
    /// <summary>
    /// An amount of one currency, saved under its key on every change.
    /// </summary>
    public class Currency
    {
        private readonly string _key;
        private double _count;

        public event Action<double> onChanged;
        public double count => _count;

        public Currency(string key)
        {
            _key = key;
            _count = DataManager.instance.LoadDouble(key);
        }

        public void Add(double amount)
        {
            _count += amount;
            DataManager.instance.Save(_count, _key);
            onChanged?.Invoke(_count);
        }

        public void Consume(double amount) => Add(-amount);
    }

    /// <summary>
    /// The player's currencies: credits spent on spins, income collected into credits, and gems.
    /// </summary>
    public class CurrencyController : SingletonMono<CurrencyController>
    {
        public Currency credits { get; private set; }
        public Currency income { get; private set; }
        public Currency gems { get; private set; }

        private void Awake()
        {
            credits = new Currency("currency_credits");
            income = new Currency("currency_income");
            gems = new Currency("currency_gems");
        }
    }
}
