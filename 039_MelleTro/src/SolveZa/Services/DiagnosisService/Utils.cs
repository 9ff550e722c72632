using MelleTro.Model.HwTest;
using MelleTro.Model.Inspect;
using System.Collections.Generic;
using System.Linq;
using Action = SolveZa.DiagnosisService.Action;

namespace SolveZa.Services.DiagnosisService.Utils
{
    /// <summary>
    /// The "Action" value of a diagnosis reply.
    /// </summary>
    public static class ActionResult
    {
        public const string SUCCESS = "SUCCESS";
        public const string FAIL_ServiceError = "FAIL_ServiceError";
        public const string FAIL_Testing = "FAIL_Testing";
        public const string FAIL_TestStopping = "FAIL_TestStopping";
        public const string FAIL_TestComplete = "FAIL_TestComplete";
        public const string FAIL_StateError = "FAIL_StateError";
        public const string FAIL_ServiceOccupied = "FAIL_ServiceOccupied";
        public const string FAIL_WrongParamter = "FAIL_WrongParamter";
    }

    /// <summary>
    /// Request "Method" names to actions; an unknown name throws KeyNotFoundException.
    /// </summary>
    public static class ActionIndex
    {
        public static readonly Dictionary<string, Action> map = new Dictionary<string, Action>
        {
            { nameof(Action.GetScenarios), Action.GetScenarios },
            { nameof(Action.StartTest), Action.StartTest },
            { nameof(Action.StopTest), Action.StopTest },
            { nameof(Action.GetTestResult), Action.GetTestResult },
        };
    }

    /// <summary>
    /// GetScenarios reply: each scenario with the names of its test items.
    /// </summary>
    public class Scenarios
    {
        public class Scenario
        {
            public string Name { get; set; }
            public List<string> TestItems { get; set; }
        }

        public List<Scenario> ScenarioList { get; set; }

        public Scenarios(IEnumerable<InspectItem> inspectItems)
        {
            ScenarioList = inspectItems.Select(i => new Scenario
            {
                Name = i.MainBtnText,
                TestItems = (i.TestItemColle ?? Enumerable.Empty<HwTestItem>()).Select(t => t.name).ToList()
            }).ToList();
        }
    }

    /// <summary>
    /// GetTestResult reply: the running scenario's items with their state and result.
    /// </summary>
    public class TestItemResults
    {
        public class TestItemResult
        {
            public string Name { get; set; }
            public int? Index { get; set; }
            public double Progress { get; set; }
            public string Status { get; set; }
            public string Result { get; set; }
            public string SymptomCode { get; set; }
            public object ExtraInfo { get; set; }
        }

        public string Scenario { get; set; }
        public double TotalProgress { get; set; }
        public List<TestItemResult> TestItems { get; set; }

        public TestItemResults(InspectItem scenario)
        {
            Scenario = scenario.MainBtnText;
            TestItems = scenario.TestItemColle.Select(t => new TestItemResult
            {
                Name = t.name,
                Index = t.index,
                Progress = t.progress,
                Status = t.status.ToString(),
                Result = t.result.ToString(),
                SymptomCode = t.symptomCode,
                ExtraInfo = t.extraInfo
            }).ToList();
            TotalProgress = TestItems.Count == 0 ? 0 : System.Math.Round(TestItems.Average(t => t.Progress));
        }
    }
}
