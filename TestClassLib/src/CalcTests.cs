/*
 * NUnit test confirming Calc.Add sums 10 and 20 to 30.
 */
using NUnit.Framework;

namespace TestClassLib
{
    [TestFixture]
    public class CalcTests
    {
        [Test]
        public void TestAdd()
        {
            Calc calc = new Calc();

            // AreEqual takes the expected value first, then the actual.
            Assert.AreEqual(30, calc.Add(10, 20));
        }
    }
}
