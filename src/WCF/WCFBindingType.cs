/*
 * Lists named-pipe and TCP bindings, each with a streamed variant; Unknown is the default value.
 */
using System.ServiceModel;
using System.ServiceModel.Discovery;


namespace RenlaVan.Utilities.WCF
{
    //===========================================================================
    public enum WCFBindingType
    {
        Unknown,
        NamedPipe,
        NamedPipeStreamed,
        TCP,
        TCPStreamed,
    }
}
