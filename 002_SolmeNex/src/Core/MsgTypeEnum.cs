/*
 * Names four kinds of message, numbered from zero in declaration order.
 */
namespace SolmeNex.Core
{
    public enum MsgTypeEnum
    {
        REGRESSION_TOOL,
        DBRequest,
        EVENT,
        EXECUTESQL
    }
}
