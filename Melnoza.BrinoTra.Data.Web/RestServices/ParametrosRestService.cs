using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest;

namespace Melnoza.BrinoTra.Data.Web.RestServices
{
	/// <summary>
	/// Has no members of its own; all behaviour comes from MelnozaRestServices.
	/// </summary>
	public class ParametrosRestService : MelnozaRestServices, IParametrosRestService
	{
		public ParametrosRestService() : base()
		{
		}
	}
}
