/*
 * Treats two mapping records as equal when they point to the same test case ID and the same
 * parameter name, so Distinct can drop repeated bindings. The hash XORs the same two keys and uses
 * 0 for a missing test case or parameter, which keeps it consistent with Equals. One shared
 * instance is created on first request.
 */
using System.Collections.Generic;

namespace RegressionTool.Components.Forms.ParametersOverrideForms
{
    public class TpParameterMappingRecord_EC : IEqualityComparer<TpParameterMappingRecord_VM>
    {
        private static TpParameterMappingRecord_EC _Instance;
        public static TpParameterMappingRecord_EC GetInstance()
        {
            return _Instance ?? (_Instance = new TpParameterMappingRecord_EC());
        }
        private TpParameterMappingRecord_EC()
        {
        }

        public bool Equals(TpParameterMappingRecord_VM x, TpParameterMappingRecord_VM y)
        {
            return (x.TestCase?.ID == y.TestCase?.ID) && (x.Parameter?.Name == y.Parameter?.Name);
        }

        public int GetHashCode(TpParameterMappingRecord_VM obj)
        {
            // Like Equals, a null TestCase or Parameter is tolerated.
            return (obj.TestCase?.ID.GetHashCode() ?? 0) ^ (obj.Parameter?.Name.GetHashCode() ?? 0);
        }
    }
}
