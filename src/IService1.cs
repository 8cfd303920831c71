/*
 * Declares the WCF service contract: licence lookups and activation keyed by machine name and
 * application, a logging call, and backup uploads sent either as one byte array or as ordered
 * chunks flagged first and last.
 */
using System.ServiceModel;



namespace ServiceInicio
{
    [ServiceContract]
    public interface IService1
    {
        [OperationContract]
        void Inicios(string cSoft,string cClien, string cmensaje);

        [OperationContract]
        int LicenciaDias(string cNomPc, string cApp);

        [OperationContract]
        string ActivLicencia(string cNomPc, string cApp, string cEmpresa);
        // Operaciones para subir ficheros al servidor de Backups
        [OperationContract]
        string UploadFile(byte[] f, string fileName, string cUsuario);

        [OperationContract]
        string UploadFilePart(byte[] filePart, string fileName, string cUsuario, bool isFirstChunk, bool isLastChunk);



    }
}
