/*
 * An artifact shape lists the ArtifactProps it offers and can refresh its profile info.
 */
namespace SolmeNex.Interfaces
{
	using global::SolmeNex.Windows.WorkflowsPropertiesUniform;
	using System.Collections.Generic;

	public interface IShapeArtifact
	{
        List<WorkflowPropsEnum.ArtifactProps> GetAvailableProperties();

	    void UpdateProfileInfo();
	}
}
