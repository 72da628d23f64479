using System;
using System.Configuration;
using Jalnovel.Apps.OperatorIdCardManager;
using Jalnovel.Apps.OperatorIdCardManager.Service;
using Jalnovel.Apps.OperatorIdCardManager.ViewModels;
using Serilog;
using Serilog.Events;
using StructureMap;
using ICardReaderContext = Jalnovel.RFID.Driver.ICardReaderContext;
using CardReaderContext = Jalnovel.RFID.Driver.CardReaderContext;

namespace Jalnovel.Apps.ToolTagManager.DependencyInjection
{
    /// <summary>
    /// Class defines the StructureMap (IoC) registry.
    /// </summary>
    public class DefaultRegistry : Registry
    {
        /// <summary>
        /// Constructor registers types.
        /// </summary>
        public DefaultRegistry()
        {
            // Note : The main reasons to use the Singleton pattern within an IoC Container are
            // (a) to prevent configuration errors by ensuring one instance per class or
            // (b) to preallocate common objects at application startup.

            For<IMainViewModel>().Use<MainViewModel>().Singleton();
            // Page view models are registered without Singleton, so StructureMap's default
            // transient lifecycle builds a new instance on each resolve and page state does not
            // carry over between resolves.
            For<IUpdateCardViewModel>().Use<UpdateCardViewModel>();
            For<IWelcomeViewModel>().Use<WelcomeViewModel>();
            For<IWriteCardViewModel>().Use<WriteCardViewModel>();
            For<IViewCardViewModel>().Use<ViewCardViewModel>();
            // The page manager, API manager and card reader context are singletons so every view
            // model shares one current page, one loaded customer and operator state, and one
            // reader connection.
            For<IPageManager>().Use<PageManager>().Singleton();
            For<IApiManager>().Use<ApiManager>().Singleton();
            For<ICardReaderContext>().Use<CardReaderContext>().Singleton();

            //Logging
            var logDir = ConfigurationManager.AppSettings["LogDir"] ??
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                        @"\Jalnovel\";

            // Both settings fall back when the key is absent; LogDir must end with a path
            // separator because it is concatenated directly with the file name.
            var logFileName = ConfigurationManager.AppSettings["LogFileName"] ?? "OperatorIdCardManager.log";


            // Configure the Serilog logger.
            var logger = new LoggerConfiguration()
                .WriteTo
                .File(logDir + logFileName,
                    LogEventLevel.Verbose,
                    outputTemplate:
                    "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    fileSizeLimitBytes: 5 * 1024 * 1024,
                    rollingInterval: RollingInterval.Day,
                    rollOnFileSizeLimit: true,
                    retainedFileCountLimit: 31
                )
                .CreateLogger();

            // The logger is built once here and that one instance is handed to every consumer, so
            // all classes write to the same rolling file.
            For<ILogger>().Use(logger).Singleton();
        }
    }
}
