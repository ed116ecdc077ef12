// Part of the stand-in application server (see AppServer.cs): it works round faults of Mono's WCF
// that a .NET client meets.
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;

namespace AppServer
{
    /// <summary>
    /// Mono's formatter ignores [ServiceKnownType], so an object[] inside an object parameter or
    /// result can't travel. This one reads and writes each part with a serializer that knows it.
    /// </summary>
    class ObjectArrayFormatter : IOperationBehavior, IDispatchMessageFormatter
    {
        OperationDescription operation;

        static DataContractSerializer Serializer(MessagePartDescription part)
        {
            return new DataContractSerializer(part.Type, part.Name, part.Namespace, new[] { typeof(object[]) });
        }

        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            operation = operationDescription;
            dispatchOperation.Formatter = this;
        }

        public void DeserializeRequest(Message message, object[] parameters)
        {
            MessageBodyDescription body = operation.Messages[0].Body;
            XmlDictionaryReader reader = message.GetReaderAtBodyContents();
            reader.ReadStartElement(body.WrapperName, body.WrapperNamespace);
            foreach (MessagePartDescription part in body.Parts)
                parameters[part.Index] = Serializer(part).ReadObject(reader);
        }

        public Message SerializeReply(MessageVersion version, object[] parameters, object result)
        {
            MessageDescription reply = operation.Messages[1];
            return Message.CreateMessage(version, reply.Action, new ReplyWriter(reply.Body, parameters, result));
        }

        class ReplyWriter : BodyWriter
        {
            readonly MessageBodyDescription body;
            readonly object[] parameters;
            readonly object result;

            public ReplyWriter(MessageBodyDescription body, object[] parameters, object result) : base(true)
            {
                this.body = body;
                this.parameters = parameters;
                this.result = result;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(body.WrapperName, body.WrapperNamespace);
                if (body.ReturnValue != null && body.ReturnValue.Type != typeof(void))
                    Serializer(body.ReturnValue).WriteObject(writer, result);
                foreach (MessagePartDescription part in body.Parts)
                    Serializer(part).WriteObject(writer, parameters[part.Index]);
                writer.WriteEndElement();
            }
        }

        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation) { }
        public void Validate(OperationDescription operationDescription) { }
    }

    /// <summary>
    /// Mono sends fault replies without RelatesTo, so the client can't match them to its call.
    /// </summary>
    class RelatesToInspector : IEndpointBehavior, IDispatchMessageInspector
    {
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            return request.Headers.MessageId;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            if (reply != null && reply.Headers.RelatesTo == null)
                reply.Headers.RelatesTo = (UniqueId)correlationState;
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }
        public void Validate(ServiceEndpoint endpoint) { }
    }
}
