/*
 * Diagnosis command names, test states and service status. Action has no explicit values, so its
 * members number 0–3 in declared order, and reordering them changes those numbers.
 */
using System;

namespace SolveZa.DiagnosisService
{
    public enum Action
    {
        GetScenarios,
        StartTest,
        StopTest,
        GetTestResult
    }

    public enum State
    {
        Invalid = 0,
        ReadyForTest = 1,
        Testing = 2,
        TestStopping = 3,
        TestFinished = 4
    }

    public enum DiagnosisServiceStatus
    {
        ASCINOTFOUND = 0,
        SERVICENOTAVAILABLE = 1,
        AVAILABLE = 2,
        NOTSUPPORT = 3,
        SERVICENEEDUPDATE = 4
    }
}
