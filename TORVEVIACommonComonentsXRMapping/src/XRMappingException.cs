/*
 * Message-only exception raised when a message lacks a node that the mapping reads.
 */
using System;

namespace TORVEVIA.CommonComonents.XRMapping
{
	/// <summary>
	/// 报文与映射不符时抛出的异常
	/// </summary>
	public class XRMappingException : Exception
	{
		public XRMappingException(string message) : base(message)
		{
		}
	}
}
