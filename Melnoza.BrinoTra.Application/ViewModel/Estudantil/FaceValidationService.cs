/*
 * Wraps a SOAP client for face validation that uses a basic HTTP binding and a fixed endpoint.
 * ValidateFaceAsync sends the raw image bytes and returns the service's status response.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Melnoza.BrinoTra.Application.ViewModel.Estudantil
{
    public class FaceValidationService
    {
        private readonly FacesValidationFacadeClient _client;

        public FaceValidationService()
        {
            BasicHttpBinding basicHttpBinding = new BasicHttpBinding();

            EndpointAddress endpointAddress = new EndpointAddress("http://203.0.113.30:21024/facesvalidationservice");
            _client = new FacesValidationFacadeClient(basicHttpBinding, endpointAddress);
        }

        /// <summary>
        /// Any failure from the service call propagates unchanged to the caller.
        /// </summary>
        public async Task<getImageStatusWithStreamResponse> ValidateFaceAsync(byte[] imageData)
        {
            try
            {
                string providedFolderName = "";
                return await _client.getImageStatusWithStreamAsync(imageData , providedFolderName);
            }
            catch (Exception ex)
            {
                throw;
            }
        }
    }
}
