/*
 * Wraps an integer bit mask so single bits or groups of bits can be tested, set, cleared or
 * switched by a boolean.
 */
namespace Ixritec.BusinessLayer.Infrastructure
{
    public class Flags
    {
        public Flags(int value)
        {
            Value = value;
        }

        public int Value { get; private set; }

        public bool IsSet(int flag)
        {
            // True only when every bit of flag is on: with Value 5 (binary 101), IsSet(4) is true
            // but IsSet(6) is false because 5 & 6 is 4; flag 0 always gives true.
            return (Value & flag) == flag;
        }

        public void Set(int flag)
        {
            Value |= flag;
        }

        public void Unset(int flag)
        {
            // Clears just the bits in flag: Value 5 with Unset(4) becomes 1.
            Value &= ~flag;
        }

        public void Toggle(int flag, bool value)
        {
            if (value)
            {
                Set(flag);
            }
            else
            {
                Unset(flag);
            }
        }
    }
}
