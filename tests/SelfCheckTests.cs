using Xunit;

namespace StateEngineCrank
{
    /// <summary>
    /// Runs the self-check tables that the program carries beside its classes.
    /// </summary>
    public class SelfCheckTests
    {
        [Fact]
        public void LabelTablePasses()
        {
            new CLabel_Test().Test();
        }

        [Fact]
        public void GuardTablePasses()
        {
            new CGuard_Test().Test();
        }

        [Fact]
        public void StateMachineTablePasses()
        {
            new CStateMachine_Test().Test();
        }
    }
}
