/*
 * The call kinds for which Swagger.GetParametersList selects parameters.
 */
namespace RegressionTool.Components.Helpers
{
    public enum WebServiceTypeEnum
    {
        REST,
        SOAP
    }
}
