/*
 * Hosts a single-instance, message-mode named pipe that serves one client at a time, reading
 * newline-terminated text and passing each trimmed line to a caller-supplied callback along with
 * the pipe's reader and writer. Run blocks indefinitely: it builds the access list once, then
 * recreates the pipe whenever an error ends the connection loop, and returns only after an
 * exception escapes that loop, such as from security setup or pipe creation, which it logs.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Zalbevan
{
    public class NamedPipeServer
    {
        private readonly String _serverName;

        public NamedPipeServer(String serverName)
        {
            this._serverName = serverName;
        }

        public void Run(Action<String, StreamReader, StreamWriter> action)
        {
            try
            {
                var pipeSecurity = new PipeSecurity();
                SecurityIdentifier localSystemSid = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
                var administratorsSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);

                // SetAccessRule replaces any existing rules for LocalSystem, and the AddAccessRule
                // calls then add read/write for Administrators and a narrower set for the process
                // owner that includes CreateNewInstance.
                pipeSecurity.SetAccessRule(new PipeAccessRule(localSystemSid, PipeAccessRights.ReadWrite, AccessControlType.Allow));
                pipeSecurity.AddAccessRule(new PipeAccessRule(administratorsSid, PipeAccessRights.ReadWrite, AccessControlType.Allow));
                pipeSecurity.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().Owner,
                    PipeAccessRights.ReadData | PipeAccessRights.WriteData | PipeAccessRights.CreateNewInstance |
                    PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes | PipeAccessRights.TakeOwnership,
                    AccessControlType.Allow));

                while (true)
                {
                    // A maximum of one server instance means a second client cannot connect until
                    // the current one disconnects; both buffers are 4096 bytes.
                    using (var pipe = NamedPipeServerStreamAcl.Create(this._serverName,
                        PipeDirection.InOut,
                        1,
                        PipeTransmissionMode.Message,
                        PipeOptions.None,
                        0x1000,
                        0x1000,
                        pipeSecurity))
                    {
                        Tracer.Trace("NamedPipeServer: Server waiting for client connection [" + this._serverName + "]");
                        while (true)
                        {
                            try
                            {
                                pipe.WaitForConnection();
                                var reader = new StreamReader(pipe);
                                var writer = new StreamWriter(pipe);

                                String message;
                                // ReadLine returns null when the client closes its end, which ends
                                // this session and leads to Disconnect so the same pipe can wait
                                // for the next client.
                                while ((message = reader.ReadLine()) != null)
                                {
                                    action(message.Trim(), reader, writer);
                                    // StreamWriter buffers its output, so flushing after each
                                    // callback sends the reply before the next line is read.
                                    writer.Flush();
                                }

                                pipe.Disconnect();
                            }
                            catch (Exception ex)
                            {
                                Tracer.Warning(ex, "NamedPipeServer: client [re]connected [" + this._serverName + "]");
                                // Breaking out disposes this pipe through the using block, and the
                                // outer loop then creates a fresh one.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "NamedPipeServer: closed! [" + this._serverName + "]");
            }
        }
    }
}
