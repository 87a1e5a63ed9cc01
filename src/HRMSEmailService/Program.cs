using System.ServiceProcess;



namespace HRMSEmailService
{
    static class Program
    {

        /// <summary>
        /// The main entry point for the application.
        /// </summary>

        static void Main()
        {

            // Only one service is hosted in this process; ServiceBase.Run blocks until the SCM
            // stops it.
            ServiceBase[] ServicesToRun;

            ServicesToRun = new ServiceBase[] 
			{ 
				new HRMSEmailService() 
			};

            ServiceBase.Run(ServicesToRun);


        }

    }

}
