// Types that the agent's full container (011 DependencyConfig) registers and that no file of the agent describes:
// each has only what its interface needs (nothing).
using Torritix.Services.SupportAssist.SupportAssistUI.Interfaces;
using Torritix.Services.SupportAssist.SupportAssistUI.Utility;

namespace Torritix.Services.SupportAssist.SupportAssistUI.Interfaces
{
    public interface IClickFeedPath
    {
    }

    public interface IUILabel
    {
    }
}

namespace Torritix.Services.SupportAssist.SupportAssistUI.Utility
{
    public class ConsumerClickFeedPath : IClickFeedPath
    {
    }

    public class UILabelConsumer : IUILabel
    {
    }

    public class CommercialClickFeedPath : IClickFeedPath
    {
    }

    public class UILabelCommercial : IUILabel
    {
    }
}
