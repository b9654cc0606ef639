/*
 * Immutable record of a process: its id, its parent's id, its name and its file path, all set by
 * the constructor in that order.
 */
namespace Zalbevan {

	using System;
	
	public class NativeProcess
	{
		
		public Int32 ProcessId { get; }
		
		public Int32 ParentProcessId { get; }
		
		public String ProcessName { get; }
		
		public String ProcessFilePath { get; }
		
		public NativeProcess(Int32 processId, Int32 parentProcessId, String processName, String processFilePath)
		{
			ProcessId = processId;
			ParentProcessId = parentProcessId;
			ProcessName = processName;
			ProcessFilePath = processFilePath;
		}
	}
}
