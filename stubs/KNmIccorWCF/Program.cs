// Stand-in for the application server: hosts IKNmIccorWCF over net.tcp under Mono, on one SQLite
// in-memory database shared by all sessions.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Xml;
using KNmIccorBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KNmIccorWCF
{
    static class Program
    {
        public static string Usuario, Clave;
        public static SqliteConnection BaseDatos;

        static void Main(string[] args)
        {
            Usuario = args[1];
            Clave = args[2];
            BaseDatos = new SqliteConnection("Data Source=:memory:");
            BaseDatos.Open();
            using (var comando = BaseDatos.CreateCommand())
            {
                comando.CommandText = "create table SALIDAS(PROGRAMA, USUARIO, EMPRESA, FECHA);" +
                    "create table PROGRAMAS(CODIGO, RUTA);" +
                    "create table RMT(ID INTEGER PRIMARY KEY, DATOS);";
                comando.ExecuteNonQuery();
            }

            var direccion = "net.tcp://127.0.0.1:" + args[0] + "/IKNmIccorWCF";
            var host = new ServiceHost(typeof(ServidorKNmIccor));
            var endpoint = host.AddServiceEndpoint(typeof(IKNmIccorWCF), new NetTcpBinding(SecurityMode.None), direccion);
            foreach (var operacion in endpoint.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new SerializadorConArreglos(operacion));
            }
            host.Description.Behaviors.Add(new ManejadorFallas());
            host.Open();
            // Mono's TcpChannelListener compares each new connection with the socket of every
            // channel it accepted before. The socket of a closing channel is already disposed, the
            // comparison throws, and the new connection is dropped until the client times out.
            // With no accepted channels kept, there is nothing to compare.
            var campos = BindingFlags.NonPublic | BindingFlags.Instance;
            object escucha = ((ChannelDispatcher)host.ChannelDispatchers[0]).Listener;
            escucha = escucha.GetType().GetField("inner_listener", campos).GetValue(escucha);
            escucha.GetType().GetField("accepted_channels", campos).SetValue(escucha, new CanalesSinGuardar());
            Console.WriteLine("Escuchando en " + direccion);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>
    /// Mono reads [ServiceKnownType] only for asynchronous operations, so every serializer is
    /// given object[] as known type here.
    /// </summary>
    class SerializadorConArreglos : DataContractSerializerOperationBehavior
    {
        public SerializadorConArreglos(OperationDescription operacion) : base(operacion) { }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, new List<Type>(knownTypes) { typeof(object[]) });
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, new List<Type>(knownTypes) { typeof(object[]) });
        }
    }

    class CanalesSinGuardar : SynchronizedCollection<IDuplexSessionChannel>
    {
        protected override void InsertItem(int index, IDuplexSessionChannel item) { }
    }

    /// <summary>
    /// Mono answers every exception, FaultException too, with an internal-error fault that lacks
    /// RelatesTo, so the client never matches it to its call. This sends the exception's own
    /// message as the fault, tied to the request. An error outside a call, such as a reply that a
    /// client that gave up no longer reads, has no request and is left to Mono.
    /// </summary>
    class ManejadorFallas : IErrorHandler, IServiceBehavior
    {
        public bool HandleError(Exception error) { return false; }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            if (OperationContext.Current == null) return;
            var codigo = new FaultCode("Sender", "http://www.w3.org/2003/05/soap-envelope");
            fault = Message.CreateMessage(version, codigo, error.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }

        public void ApplyDispatchBehavior(ServiceDescription descripcion, ServiceHostBase host)
        {
            foreach (ChannelDispatcher despachador in host.ChannelDispatchers) despachador.ErrorHandlers.Add(this);
        }

        public void AddBindingParameters(ServiceDescription descripcion, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parametros) { }

        public void Validate(ServiceDescription descripcion, ServiceHostBase host) { }
    }
}
