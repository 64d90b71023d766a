namespace TORVEVIA.Framework.InterfaceMP1
{
	/// <summary>
	/// 消息泵接口，平台调用报文处理时传入（为空时表示客户端）
	/// </summary>
	public interface IMessagePump_1
	{
	}
}
