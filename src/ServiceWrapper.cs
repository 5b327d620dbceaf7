using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session channel of contract T to the application server at
    /// net.tcp://server:port/ContractName.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private ChannelFactory<T> factory;

        public ServiceWrapper(string server, string port)
        {
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", server, port, typeof(T).Name)));
            ObjectArrayKnownType.Apply(factory.Endpoint.Contract);
        }

        public T Channel
        {
            get
            {
                return factory.CreateChannel();
            }
        }
    }

    /// <summary>
    /// Serializer behaviour that adds object[] to the known types of an operation, so that arrays
    /// inside object parameters and results travel. Mono ignores ServiceKnownType on synchronous
    /// operations, so both the client and the server apply this to every operation.
    /// </summary>
    public class ObjectArrayKnownType : DataContractSerializerOperationBehavior
    {
        public ObjectArrayKnownType(OperationDescription operation) : base(operation)
        {
        }

        public static void Apply(ContractDescription contract)
        {
            foreach (OperationDescription operation in contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new ObjectArrayKnownType(operation));
            }
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            List<Type> types = new List<Type>(knownTypes);
            types.Add(typeof(object[]));
            return new DataContractSerializer(type, name, ns, types);
        }
    }
}
