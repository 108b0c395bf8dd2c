/*
 * Adds two integers, returning their sum.
 */
namespace TestClassLib
{
    public class Calc
    {
        public int Add(int a, int b)
        {
            // Overflow wraps under default unchecked arithmetic.
            return a + b;
        }
    }
}
