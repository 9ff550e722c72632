/*
 * Provides a system check entry whose Start, Update and Complete do nothing, so its status stays
 * Init and its result stays Normal; IsResultSuccess always returns true.
 */
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace MelleTro.Model.HwTest
{
    [DataContract()]
    class SysDiagTestItem : HwTestItem
    {
        private const string className = "System check";

        public SysDiagTestItem(int _index = 0)
        {
            this.name = TestItemName.SystemCheck;
            this.progress = 0.0;
            this.index = _index;
            this.type = Type.Test;
            this.status = TestStatus.Init;
            this.result = ResultStatus.Normal;
        }

        public override void Complete()
        {
        }

        public override void Start(ASHWTest test)
        {
        }

        /// <summary>
        /// Not async, so the exception is thrown when Stop is called rather than when a returned
        /// task is awaited.
        /// </summary>
        public override Task Stop(ASHWTest test)
        {
            throw new NotSupportedException();
        }

        public override void Update(ASHWTest test)
        {
        }

        protected override bool IsResultSuccess(string symptomCode)
        {
            return true;
        }
    }
}
