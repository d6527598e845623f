// Stand-in for the scripts' socket.io client library, which no registry serves: it hands each call
// on to the NuGet package SocketIOClient (class SocketIO). Every message is the socket.io event
// "message" carrying one text.
using System;

namespace SocketIOClient
{
	public class Client
	{
		private SocketIO io;
		private bool closed;
		
		public event EventHandler Opened;
		public event EventHandler<MessageEventArgs> Message;
		public event EventHandler SocketConnectionClosed;
		public event EventHandler<ErrorEventArgs> Error;
		
		public Client(string url)
		{
			io = new SocketIO(url);
			io.OnConnected += (sender, e) =>
			{
				// A socket closed while it was still connecting does not open.
				if(closed)
				{
					io.DisconnectAsync();
				}
				else
				{
					Opened?.Invoke(this, e);
				}
			};
			io.OnDisconnected += (sender, reason) => SocketConnectionClosed?.Invoke(this, EventArgs.Empty);
			io.OnError += (sender, error) => Error?.Invoke(this, new ErrorEventArgs(error));
			io.OnReconnectError += (sender, error) => Error?.Invoke(this, new ErrorEventArgs(error.Message));
			io.On("message", response => Message?.Invoke(this, new MessageEventArgs(response.GetValue<string>())));
		}
		
		public void Connect()
		{
			io.ConnectAsync();
		}
		
		public void Send(string text)
		{
			io.EmitAsync("message", text);
		}
		
		public void Close()
		{
			closed = true;
			io.DisconnectAsync().Wait();
		}
	}
	
	public class MessageEventArgs : EventArgs
	{
		public Message Message;
		
		public MessageEventArgs(string text)
		{
			Message = new Message { MessageText = text };
		}
	}
	
	public class Message
	{
		public string MessageText;
	}
	
	public class ErrorEventArgs : EventArgs
	{
		public string Message;
		
		public ErrorEventArgs(string message)
		{
			Message = message;
		}
	}
}
