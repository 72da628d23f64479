using Jalnovel.Apps.OperatorIdCardManager.Service;
using Jalnovel.Apps.OperatorIdCardManager.Utils;
using Jalnovel.Apps.OperatorIdCardManager.ViewModels;
using Jalnovel.Apps.ToolTagManager.DependencyInjection;
using Jalnovel.RFID.Driver;
using Jalnovel.RFID.Driver.HID;
using Jalnovel.RFID.Driver.Models;
using Jalnovel.WPF.Resources.Controls;
using Jalnovel.WPF.Service.Models;
using Jalnovel.WPF.Service.Validation;
using Serilog;
using Squirrel;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace Jalnovel.Apps.OperatorIdCardManager
{
    public partial class App : Application
    {
        private readonly ILogger _logger;

        public App()
        {
            App.Container = IoC.Initialize();
            this._logger = App.Container.GetInstance<ILogger>();
        }

        public static StructureMap.IContainer Container { get; private set; }

        public static bool IsUserAuthenticated { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            Version version = Assembly.GetEntryAssembly().GetName().Version;
            this._logger.Information(string.Format("Current version: {0}.{1} build {2}", version.Major, version.Minor, version.Build), string.Empty);
            this._logger.Information("Application launched by user!");
            base.OnStartup(e);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(this.CurrentDomain_UnhandledException);
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
            this.MainWindow = App.Container.GetInstance<MainWindow>();
            Application.Current.MainWindow.Show();
            Task.Run(async () =>
            {
                await this.CheckForUpdateAsync();
            });
        }

        private async Task CheckForUpdateAsync()
        {
            try
            {
                bool isUpdated = false;
                string updateUrl = ConfigurationManager.AppSettings["JalnovelOperatorIdCardAppUpdateUrl"];
                if (!string.IsNullOrEmpty(updateUrl))
                {
                    using (UpdateManager updateManager = new UpdateManager(updateUrl))
                    {
                        if (await updateManager.UpdateApp() != null)
                        {
                            isUpdated = true;
                        }
                    }
                }

                if (isUpdated)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        new MessageWindow("Info", "A new version of the application was downloaded. The app will now restart.", string.Empty, MessageType.Information).ShowDialog();
                        UpdateManager.RestartApp();
                    }));
                }
            }
            catch (Exception ex)
            {
                this._logger.Error(ex, "Unexpected error performing application update");
            }
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            this._logger.Error("An unhanded exception has occurred:");
            this._logger.Error(e.ExceptionObject.ToString());
        }
    }

    public partial class MainWindow : Window
    {
        public MainWindow(IMainViewModel model)
        {
            MainWindow._model = model ?? throw new ArgumentNullException(nameof(model));
            this.InitializeComponent();
            this.DataContext = MainWindow._model;
            this.Loaded += new RoutedEventHandler(this.MainWindow_Loaded);
            string environment = ConfigurationManager.AppSettings["JalnovelAnalyticsEnvironment"];
            if (!string.IsNullOrEmpty(environment))
            {
                this.Title = "Jalnovel Operator ID Card Manager - " + environment;
            }
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            MainWindow._model.OnLoaded();
        }

        private void contentScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = (ScrollViewer)sender;
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
        }

        private static IMainViewModel _model;
    }
}

namespace Jalnovel.Apps.OperatorIdCardManager.Properties
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [DebuggerNonUserCode]
    internal class Resources
    {
        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (Resources.resourceMan == null)
                {
                    Resources.resourceMan = new ResourceManager("Jalnovel.Apps.OperatorIdCardManager.Properties.Resources", typeof(Resources).Assembly);
                }

                return Resources.resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return Resources.resourceCulture;
            }

            set
            {
                Resources.resourceCulture = value;
            }
        }

        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;
    }

    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.7.0.0")]
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default
        {
            get
            {
                return Settings.defaultInstance;
            }
        }

        private static Settings defaultInstance = (Settings)SettingsBase.Synchronized(new Settings());
    }
}

namespace Jalnovel.Apps.OperatorIdCardManager.Models
{
    public class CSCSCard : MifareCard
    {
        public CSCSCard()
        {
            this.InitialiseBlocks();
        }

        public CSCSCard(IApiManager apiMan, ICardReaderContext readerContext)
        {
            this.apiManager = apiMan;
            this.InitialiseBlocks();
            this.Fill(readerContext);
        }

        public override void Fill(ICardReaderContext context)
        {
            if (context.CardType == CardTypeName.CSCS)
            {
                this.ReadBlock(context, 0, 0).Take(16).ToArray<byte>().CopyTo(base.Sector0.ManufacturerData.Data, 0);
                this.ReadBlock(context, 1, 0).Take(16).ToArray<byte>().CopyTo(base.Sector0.Block1.Data, 0);
                this.ReadBlock(context, 2, 0).Take(16).ToArray<byte>().CopyTo(base.Sector0.Block2.Data, 0);
                this.ReadBlock(context, 3, 0).Take(16).ToArray<byte>().CopyTo(base.Sector0.Trailer.Data, 0);
                this.ReadBlock(context, 20, 3).Take(16).ToArray<byte>().CopyTo(base.Sector5.Block0.Data, 0);
                this.ReadBlock(context, 21, 3).Take(16).ToArray<byte>().CopyTo(base.Sector5.Block1.Data, 0);
                this.ReadBlock(context, 22, 3).Take(16).ToArray<byte>().CopyTo(base.Sector5.Block2.Data, 0);
                this.ReadBlock(context, 23, 3).Take(16).ToArray<byte>().CopyTo(base.Sector5.Trailer.Data, 0);
                this.operator1 = new MifareOperator(base.Sector5.Block0.Data);
                this.operator2 = new MifareOperator(base.Sector5.Block1.Data);
                this.operator3 = new MifareOperator(base.Sector5.Block2.Data);
                this.CardType = CardTypeName.CSCS;
                this.UID = context.CardUID;
            }
        }

        public void Update(ICardReaderContext context)
        {
            this.CheckCardSecurity(context);
            if (this.Operators.Any(o => o.CustomerId == this.apiManager.CustomerID))
            {
                MifareOperator mifareOperator = this.operators.Single(o => o.CustomerId == this.apiManager.CustomerID);
                byte blockNumber = (byte)(this.operators.IndexOf(mifareOperator, 0) + 20);
                this.WriteBlock(context, blockNumber, mifareOperator.Data, 4, 97);
            }
            else
            {
                throw new ApplicationException("No Operator data on this card for the current Customer");
            }
        }

        public void Update(ICardReaderContext context, Operator operatorRecord)
        {
            if (this.OperatorIsValid(operatorRecord))
            {
                if (this.Operators.Any(o => o.CustomerId == this.apiManager.CustomerID))
                {
                    MifareOperator mifareOperator = this.operators.Single(o => o.CustomerId == this.apiManager.CustomerID);
                    mifareOperator.OperatorId = operatorRecord.OperatorId;
                    mifareOperator.EAV = operatorRecord.EavLevel;
                    mifareOperator.ELV = operatorRecord.ElvLevel;
                    this.Update(context);
                }
                else
                {
                    this.ShiftOperatorRecords();
                    this.Operator1.OperatorId = operatorRecord.OperatorId;
                    this.Operator1.EAV = operatorRecord.EavLevel;
                    this.Operator1.ELV = operatorRecord.ElvLevel;
                    this.Operator1.CustomerId = this.apiManager.CustomerID;
                    this.UpdateAllOperators(context);
                }
            }
            else
            {
                throw new ApplicationException("Operator details don't match the information on the CSCS Card");
            }
        }

        public void UpdateAllOperators(ICardReaderContext context)
        {
            this.CheckCardSecurity(context);
            this.WriteBlock(context, 20, this.Operator1.Data, 4, 97);
            this.WriteBlock(context, 21, this.Operator2.Data, 4, 97);
            this.WriteBlock(context, 22, this.Operator3.Data, 4, 97);
        }

        public bool OperatorIsValid(Operator operatorRecord)
        {
            bool result = true;
            if (string.IsNullOrEmpty(this.FirstInitial) || string.IsNullOrEmpty(this.LastName))
            {
                throw new ApplicationException("This CSCS card has not been initialised.");
            }

            if (operatorRecord.FirstName.Trim().Substring(0, 1).ToLower() != this.FirstInitial.ToLower())
            {
                result = false;
            }

            if (operatorRecord.LastName.Trim().ToLower() != this.LastName.ToLower())
            {
                result = false;
            }

            if (operatorRecord.CSCSId != this.CscsId)
            {
                result = false;
            }

            if (operatorRecord.CSCSId == null)
            {
                result = false;
            }

            return result;
        }

        public string FirstInitial
        {
            get
            {
                byte[] bytes = this.Sector0.Block1.Data.Take(1).ToArray();
                return Encoding.ASCII.GetString(bytes).Trim().Trim('\0');
            }
        }

        public string FirstName
        {
            get
            {
                return this.FirstInitial;
            }
        }

        public string LastName
        {
            get
            {
                byte[] bytes = this.Sector0.Block1.Data.Skip(1).TakeWhile(b => b > 0).ToArray();
                return Encoding.ASCII.GetString(bytes).Trim().Trim('\0');
            }
        }

        public uint CscsId
        {
            get
            {
                byte[] bytes = this.Sector0.Block2.Data.Take(4).ToArray();
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(bytes);
                }

                return BitConverter.ToUInt32(bytes, 0);
            }
        }

        public MifareOperator Operator1
        {
            get
            {
                return this.operator1;
            }

            set
            {
                this.operator1 = value;
            }
        }

        public MifareOperator Operator2
        {
            get
            {
                return this.operator2;
            }

            set
            {
                this.operator2 = value;
            }
        }

        public MifareOperator Operator3
        {
            get
            {
                return this.operator3;
            }

            set
            {
                this.operator3 = value;
            }
        }

        public List<MifareOperator> Operators
        {
            get
            {
                if (this.operators == null)
                {
                    this.operators = new List<MifareOperator>
                    {
                        this.Operator1,
                        this.Operator2,
                        this.Operator3
                    };
                }

                return this.operators;
            }
        }

        public void ShiftOperatorRecords()
        {
            this.Operator2.Data.CopyTo(this.Operator3.Data, 0);
            this.Operator1.Data.CopyTo(this.Operator2.Data, 0);
            Array.Clear(this.Operator1.Data, 0, 15);
            Array.Clear(this.Operator2.Data, 15, 1);
        }

        public CardTypeName CardType
        {
            get
            {
                byte cardType = this.Sector5.Block0.Data[15];
                if (cardType != 2)
                {
                    throw new ArgumentException("Invalid Card Type");
                }

                return (CardTypeName)cardType;
            }
            set
            {
                if (value != CardTypeName.CSCS)
                {
                    throw new ArgumentException("Invalid Card Type");
                }

                this.Sector5.Block0.Data[15] = (byte)value;
            }
        }

        public bool CheckCardSecurity(ICardReaderContext context)
        {
            if (!this.cardSecurityIsValid)
            {
                if (this.Sector5.Trailer.AccessBytes.SequenceEqual(HIDConstants.ACCESS_BITS_CSCS_SECTOR_5))
                {
                    this.cardSecurityIsValid = true;
                }
                else
                {
                    if (this.WriteBlock(context, 23, HIDConstants.TRAILER_CSCS_SECTOR_5, 4, 97))
                    {
                        this.cardSecurityIsValid = true;
                    }
                }
            }

            return this.cardSecurityIsValid;
        }

        private List<MifareOperator> operators;

        private bool cardSecurityIsValid;

        private MifareOperator operator1;

        private MifareOperator operator2;

        private MifareOperator operator3;

        private IApiManager apiManager;
    }

    public abstract class MifareCard : BindableBase
    {
        public MifareCardManufacturerSector Sector0 { get; set; }

        public MifareCardSector Sector1 { get; set; }

        public MifareCardSector Sector2 { get; set; }

        public MifareCardSector Sector3 { get; set; }

        public MifareCardSector Sector4 { get; set; }

        public MifareCardSector Sector5 { get; set; }

        public MifareCardSector Sector6 { get; set; }

        public MifareCardSector Sector7 { get; set; }

        public MifareCardSector Sector8 { get; set; }

        public MifareCardSector Sector9 { get; set; }

        public MifareCardSector Sector10 { get; set; }

        public MifareCardSector Sector11 { get; set; }

        public MifareCardSector Sector12 { get; set; }

        public MifareCardSector Sector13 { get; set; }

        public MifareCardSector Sector14 { get; set; }

        public MifareCardSector Sector15 { get; set; }

        public MifareCardSector Sector16 { get; set; }

        public string UID { get; set; }

        protected void InitialiseBlocks()
        {
            this.Sector0 = new MifareCardManufacturerSector
            {
                ManufacturerData = new MifareDataBlock
                {
                    Data = new byte[16]
                },
                Block1 = new MifareDataBlock
                {
                    Data = new byte[16]
                },
                Block2 = new MifareDataBlock
                {
                    Data = new byte[16]
                },
                Trailer = new MifareTrailerBlock
                {
                    Data = new byte[16]
                }
            };
            this.Sector5 = new MifareCardSector
            {
                Block0 = new MifareDataBlock
                {
                    Data = new byte[16]
                },
                Block1 = new MifareDataBlock
                {
                    Data = new byte[16]
                },
                Block2 = new MifareDataBlock
                {
                    Data = new byte[16]
                },
                Trailer = new MifareTrailerBlock
                {
                    Data = new byte[16]
                }
            };
        }

        protected byte[] ReadBlock(ICardReaderContext reader, byte blockNumber, byte keySlot)
        {
            ScardTransmitResult scardTransmitResult = reader.ReadBlock(blockNumber, keySlot, 96);
            if (!scardTransmitResult.IsSuccess)
            {
                throw new ApplicationException("Error reading the card data: " + scardTransmitResult.StatusCode.ToString());
            }
            return scardTransmitResult.Data;
        }

        protected bool WriteBlock(ICardReaderContext reader, byte blockNumber, byte[] data, byte keySlot, byte keyType = 97)
        {
            ScardTransmitResult scardTransmitResult = reader.WriteBlock(blockNumber, data, keySlot, keyType);
            if (!scardTransmitResult.IsSuccess)
            {
                throw new ApplicationException("Error writing the card data: " + scardTransmitResult.StatusCode.ToString());
            }
            return scardTransmitResult.IsSuccess;
        }

        public abstract void Fill(ICardReaderContext reader);
    }

    public class MifareCardManufacturerSector : MifareCardSectorBase
    {
        public MifareDataBlock ManufacturerData { get; set; }
    }

    public class MifareCardSector : MifareCardSectorBase
    {
        public MifareDataBlock Block0 { get; set; }
    }

    public abstract class MifareCardSectorBase
    {
        public MifareDataBlock Block1 { get; set; }

        public MifareDataBlock Block2 { get; set; }

        public MifareTrailerBlock Trailer { get; set; }
    }

    public class MifareDataBlock
    {
        public byte[] Data
        {
            get
            {
                return this.data;
            }

            set
            {
                this.data = value;
            }
        }

        private byte[] data = new byte[16];
    }

    public class MifareTrailerBlock
    {
        public byte[] Data
        {
            get
            {
                return this.data;
            }

            set
            {
                this.data = value;
            }
        }

        public byte[] KeyA
        {
            get
            {
                byte[] array = new byte[6];
                this.data.Take(6).ToArray().CopyTo(array, 0);
                return array;
            }

            set
            {
                if (value.Length == 6)
                {
                    value.CopyTo(this.data, 0);
                }
            }
        }

        public byte[] KeyB
        {
            get
            {
                byte[] array = new byte[6];
                this.data.Skip(10).Take(6).ToArray().CopyTo(array, 0);
                return array;
            }

            set
            {
                if (value.Length == 6)
                {
                    value.CopyTo(this.data, 10);
                }
            }
        }

        public byte[] AccessBytes
        {
            get
            {
                byte[] array = new byte[4];
                this.data.Skip(6).Take(4).ToArray().CopyTo(array, 0);
                return array;
            }

            set
            {
                if (value.Length == 4)
                {
                    value.CopyTo(this.data, 6);
                }
            }
        }

        private byte[] data = new byte[16];
    }

    public class MifareOperator : BindableBase
    {
        public MifareOperator(byte[] operatorData)
        {
            this.Data = operatorData;
        }

        public byte[] Data
        {
            get
            {
                return this.data;
            }

            set
            {
                if (value.Length < this.dataLength)
                {
                    throw new ApplicationException("Invalid Operator Data");
                }

                this.data = value;
            }
        }

        [Required]
        [MaxLength(16)]
        public string OperatorId
        {
            get
            {
                byte[] operatorIdBytes = this.Data.Take(8).ToArray();
                return MifareUtils.GetOperatorIdFromBytes(operatorIdBytes);
            }
            set
            {
                if (value.Length > 16)
                {
                    throw new ArgumentException("Invalid Operator ID");
                }

                this.ValidateProperty("OperatorId", value);
                MifareUtils.GetOperatorIdBytes(value).CopyTo(this.Data, 0);
                this.RaisePropertyChanged("OperatorId");
            }
        }

        [Required]
        public ushort CustomerId
        {
            get
            {
                byte[] customerIdBytes = this.Data.Skip(8).Take(2).ToArray();
                return MifareUtils.GetUInt16FromBytes(customerIdBytes);
            }
            set
            {
                this.ValidateProperty("CustomerId", value);
                MifareUtils.GetUInt16Bytes(value).CopyTo(this.Data, 8);
                this.RaisePropertyChanged("CustomerId");
            }
        }

        [RequiredUInt]
        [Range(1, 999)]
        [LessThan("ELV", false, ErrorMessage = "EAV must be less than ELV")]
        public ushort EAV
        {
            get
            {
                byte[] eavBytes = this.Data.Skip(10).Take(2).ToArray();
                return MifareUtils.GetUInt16FromBytes(eavBytes);
            }
            set
            {
                this.ValidateProperty("EAV", value);
                MifareUtils.GetUInt16Bytes(value).CopyTo(this.Data, 10);
                this.RaisePropertyChanged("EAV");
            }
        }

        [GreaterThan("EAV", false, ErrorMessage = "ELV must be greater than EAV")]
        [Range(1, 999)]
        [RequiredUInt]
        public ushort ELV
        {
            get
            {
                byte[] elvBytes = this.Data.Skip(12).Take(2).ToArray();
                return MifareUtils.GetUInt16FromBytes(elvBytes);
            }
            set
            {
                this.ValidateProperty("ELV", value);
                MifareUtils.GetUInt16Bytes(value).CopyTo(this.Data, 12);
                this.RaisePropertyChanged("ELV");
            }
        }

        private int dataLength = 14;

        private byte[] data = new byte[16];
    }
}
