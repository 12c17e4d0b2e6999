namespace idleemoji
{
    /// <summary>
    /// A lasting multiplier saved under its key; 1 while never set.
    /// </summary>
    public class Multiplier
    {
        private readonly string _key;

        public Multiplier(string key)
        {
            _key = key;
        }

        public float value
        {
            get => DataManager.instance.HasKey(_key) ? DataManager.instance.Load<float>(_key) : 1;
            set => DataManager.instance.Save(value, _key);
        }
    }
}
