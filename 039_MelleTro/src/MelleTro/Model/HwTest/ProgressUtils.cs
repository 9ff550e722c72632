/*
 * Turns one test's percentage into an overall percentage across several tests run one after
 * another.
 */
namespace MelleTro.Model.HwTest
{
    class ProgressUtils
    {
        private int compTestCount;
        private int totalTestCount;

        public ProgressUtils(int testCount)
        {
            totalTestCount = testCount;
            compTestCount = 0;
        }

        public int GetTotalProgress(int curProgress)
        {
            // Uses integer division: with 2 of 4 done and the current test at 50%, (200 + 50) / 4
            // = 62. A zero count divides by zero.
            return (compTestCount * 100 + curProgress) / totalTestCount;
        }

        public void AddCompleteCount()
        {
            compTestCount++;
        }
    }
}
