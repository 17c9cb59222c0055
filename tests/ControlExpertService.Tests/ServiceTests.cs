/*
 * Runs the Windows service's start and stop handlers against a prepared database and registry,
 * then checks what was loaded and logged. OnStart takes the connection settings from the registry,
 * loads employees, cameras, cards and scanners, and writes a line for each to ControlExpert.log.
 * OnStop is called only once the service's TCP port answers.
 */
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using Microsoft.Win32;
using PelviRel;
using Xunit;

namespace ControlExpertService.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void StartLoadsTheBaseAndStopClosesTheLog()
        {
            Base.Open();
            // The inactive scanner is still expected to be loaded, and card 1715004 belongs to
            // employee 1.
            Base.Query("Expert", "INSERT INTO Employees (FirstName, LastName) VALUES ('Jan', 'Kowalski'), ('Anna', 'Nowak');" +
                "INSERT INTO Cards (Number, VirtualNumber, Employee) VALUES (1715004, '1', 1), (99, '2', NULL);" +
                "INSERT INTO Cameras (Ip, Port, Active) VALUES ('127.0.0.1', 8080, true);" +
                "INSERT INTO Scanners (Ip, Active, Type, Description) VALUES ('127.0.0.9', false, 10, 'Brama')");
            // Cleared so the value checked at the end can only have come from the registry.
            Settings.mBaseSource = "";
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Teltalix\ControlService"))
            {
                key.SetValue("BaseSource", "127.0.0.1");
                key.SetValue("BaseExpert", "Expert");
                key.SetValue("BaseExpertPhoto", "ExpertPhoto");
                // User and password are stored after passing through Helper.Code; writing under
                // LocalMachine needs administrator rights.
                key.SetValue("BaseUser", Helper.Code("expert"));
                key.SetValue("BasePassword", Helper.Code("expert"));
            }
            string log = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "ControlExpert.log");
            // Deleted so the log lines checked below come from this run only.
            File.Delete(log);

            Service service = new Service();
            // OnStart and OnStop are not public, so they are invoked through reflection.
            typeof(Service).GetMethod("OnStart", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, new object[] { new string[0] });
            // Polls until port 13579 accepts a connection, and only then stops the service.
            Assert.True(Base.WaitFor(() => { try { new TcpClient("127.0.0.1", 13579).Close(); return true; } catch { return false; } }));
            typeof(Service).GetMethod("OnStop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, null);

            Assert.Equal("127.0.0.1", Settings.mBaseSource);
            Assert.Equal(2, Employee.mList.Count);
            Assert.Equal("Jan Kowalski", Card.GetNumber(1715004).EmployeeFullName);
            Assert.Single(Camera.mList);
            Assert.Equal("Brama", Scanner.mList[0].Description);
            string text = File.ReadAllText(log);
            foreach (string line in new[] { "Base connected successfully!", "Employees loaded: 2", "Cameras loaded: 1", "Cards loaded: 2", "Scanners loaded: 1" })
                Assert.Contains(line, text);
        }
    }
}
