/*
 * KeyEvent and NumKeyEventArgs are small carriers for key input: a key code with a hold flag and a
 * repeat count that defaults to 0, and a single number. Values are set only through the
 * constructors.
 */
namespace Galrinor.Shared
{
    public class KeyEvent
    {
        public KeyEvent(string keycode, bool hold, int repeatCount = 0)
        {
            KeyCode = keycode;
            Hold = hold;
            RepeatCount = repeatCount;
        }

        public string KeyCode { get; private set; }
        public bool Hold { get; private set; }
        public int RepeatCount { get; private set; }
    }

    public class NumKeyEventArgs
    {
        public int Num { get; private set; }
        public NumKeyEventArgs(int num)
        {
            Num = num;
        }
    }
}
