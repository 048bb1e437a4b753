/*
 * Categories a notice can carry; None is the default zero value.
 */
namespace Eltalor
{
    public enum NoticeGroup
    {
        None,
        General,
        Warning,
        Error,
        Statistic,
        Config,
        Failure,
    }
}
