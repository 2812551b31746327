namespace InfrastructureExample
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;

    using Microsoft.Practices.Prism.Events;

    using Talvevan.EZZone.Model;
    using Talvevan.EZZone.UI.Infrastructure.Events;
    using Talvevan.EZZone.UI.Infrastructure.Services;
    using Talvevan.EZZone.Watbus;
    using Talvevan.EZZone.Watbus.Connection;

    using Unity;

    /// <summary>
    /// Scans an Ethernet location for controllers, saves their system image and opens the file
    /// again as an offline system: InfrastructureExample.exe host:port [file].
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Runs the example.
        /// </summary>
        /// <param name="args">The Ethernet location, and optionally the system image file.</param>
        /// <returns>0 when the file was saved and opened, 1 otherwise.</returns>
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: InfrastructureExample.exe host:port [file.wsi]");
                return 1;
            }

            IUnityContainer container = Shell.Create();
            IModelService modelService = container.Resolve<IModelService>();
            ISystemImageService systemImageService = container.Resolve<ISystemImageService>();
            AutoResetEvent messageShown = new AutoResetEvent(false);
            container.Resolve<IEventAggregator>().GetEvent<MessageEvent>().Subscribe(message =>
            {
                Console.WriteLine("Message: {0}: {1}", message.Title, message.Message);
                messageShown.Set();
            });

            Console.WriteLine("Scanning {0} ...", args[0]);
            modelService.ScanForOnlineSystems(new List<WatbusLocation> { new WatbusLocation(InterfaceType.Ethernet, args[0], "Ethernet", "Ethernet " + args[0], string.Empty) });
            IEZSystem online = modelService.OnlineSystems.First();
            foreach (IDevice device in online.Devices)
            {
                Console.WriteLine("  Found {0}, firmware {1}", device.FullDescription, device.SoftwareRevision);
            }

            online.ExportFileLocation = Path.GetFullPath(args.Length > 1 ? args[1] : "Example system.wsi");
            Console.WriteLine("Saving the system image to {0} ...", online.ExportFileLocation);
            systemImageService.ExportSystemImage(online, true);
            messageShown.WaitOne();

            Console.WriteLine("Opening {0} as an offline system ...", online.ExportFileLocation);
            modelService.LoadOfflineSystem(online.ExportFileLocation);
            foreach (IEZSystem offline in modelService.OfflineSystems)
            {
                Console.WriteLine("  Offline system '{0}'", offline.Description);
                foreach (IDevice device in offline.Devices)
                {
                    int members = device.Classes.Sum(c => device.Instances(c).Sum(i => device.Feature(c, i).MemberIds.Count));
                    Console.WriteLine("  Found {0}: classes {1}, {2} members", device.FullDescription, string.Join(", ", device.Classes), members);
                }
            }

            modelService.CloseOnlineSystems();
            return modelService.OfflineSystems.Count == 1 ? 0 : 1;
        }
    }
}
