namespace ObvaVex.Targeting
{
    /// <summary>
    /// Definition of the Binary layer block codes.
    /// </summary>
    public static class BinaryBlockCodes
    {
        /// <summary>
        /// IL Container block code.
        /// </summary>
        public const short Os = 0x05;
        /// <summary>
        /// RIF Container block code.
        /// </summary>
        public const short OsRif = 0x06;

        /// <summary>
        /// Boot Container block code.
        /// </summary>
        public const short Bootloader = 0xb0;
        /// <summary>
        /// Boot RIF Container block code.
        /// </summary>
        public const short BootloaderRif = 0xb1;

        /// <summary>
        /// Firmware and bootloader RIF block subcode.
        /// </summary>
        public const short OsRifTypeInt32 = 1;
        /// <summary>
        /// Firmware and bootloader RIF block subcode.
        /// </summary>
        public const short BootloaderRifTypeInt32 = 1;

        /// <summary>
        /// Application container block code.
        /// </summary>
        public const short Application = 0x03B9; // 953
        /// <summary>
        /// Application Configuration block subcode.
        /// </summary>
        public const short ApplicationConfig = 2;
        /// <summary>
        /// Application POU block subcode.
        /// </summary>
        public const short ApplicationPou = 3;
        /// <summary>
        /// Application Channels block subcode.
        /// </summary>
        public const short ApplicationChannels = 7;
        /// <summary>
        /// Application Init Task block subcode.
        /// </summary>
        public const short ApplicationInit = 8;
        /// <summary>
        /// Application Info block subcode.
        /// </summary>
        public const short ApplicationInfo = 9;
        /// <summary>
        /// Application Persistence block subcode.
        /// </summary>
        public const short ApplicationPersistence = 10;
        /// <summary>
        /// Application image block subcode.
        /// </summary>
        public const short ApplicationImage = 11;
        /// <summary>
        /// Application ADDs files block subcode.
        /// </summary>
        public const short ApplicationEmbedded = 12;
        /// <summary>
        /// Application Languages data block subcode.
        /// </summary>
        public const short ApplicationLanguage = 13;
        /// <summary>
        /// Application Meta data block subcode.
        /// </summary>
        public const short ApplicationMeta = 14;
        /// <summary>
        /// Application Font data block subcode.
        /// </summary>
        public const short ApplicationFont = 15;
        /// <summary>
        /// Application retain data block subcode.
        /// </summary>
        public const short ApplicationRetention = 16;
        /// <summary>
        /// Application Device Configuration data block subcode.
        /// </summary>
        public const short ApplicationDevice = 17;
        /// <summary>
        /// Application UoM (Unit Of Measures) block subcode.
        /// </summary>
        public const short ApplicationUoM = 18;

        /// <summary>
        /// Security container block code.
        /// </summary>
        public const short Security = 0x03BA; // 954
        /// <summary>
        /// Security RSA crypto key block subcode.
        /// </summary>
        public const short SecurityRsakey = 1;

        /// <summary>
        /// Commissioning container block code.
        /// </summary>
        public const short Commissioning = 0x03BB; //955
        /// <summary>
        /// Commissioning Info data block subcode.
        /// </summary>
        public const short CommissioningInfo = 1;
        /// <summary>
        /// Commissioning Profiles data block subcode.
        /// </summary>
        public const short CommissioningProfiles = 2;
        /// <summary>
        /// Commissioning NFC data block subcode.
        /// </summary>
        public const short CommissioningNfcCrc = 3;
        /// <summary>
        /// Commissioning Languages data block subcode.
        /// </summary>
        public const short CommissioningLanguages = 4;
        /// <summary>
        /// Commissioning binary configurations data block subcode.
        /// </summary>
        public const short CommissioningBinaryConfigurations = 5;
        /// <summary>
        /// Commissioning textual configurations data block block subcode.
        /// </summary>
        public const short CommissioningTextualConfigurations = 6;
        /// <summary>
        /// Commissioning subconfigurations CRC data block subcode.
        /// </summary>
        public const short CommissioningStcCrc = 7;
        /// <summary>
        /// Commissioning profiles CRC data block subcode.
        /// </summary>
        public const short CommissioningProfilesCrc = 8;
        /// <summary>
        /// Commissioning languages CRC data block subcode.
        /// </summary>
        public const short CommissioningLanguagesCrc = 9;
        /// <summary>
        /// Commissioning binary configurations CRC data block subcode.
        /// </summary>
        public const short CommissioningBinaryConfigurationsCrc = 10;
        /// <summary>
        /// Commissioning textual configurations CRC data block subcode.
        /// </summary>
        public const short CommissioningTextualConfigurationsCrc = 11;


        /// <summary>
        /// Version block code.
        /// </summary>
        public const short VersionBlockCode = 956; //0x03BC;
        /// <summary>
        /// Cvs version block subcode.
        /// </summary>
        public const short VersionBlockCodeRevisionCVS = 1;
        /// <summary>
        /// Ide version block subcode.
        /// </summary>
        public const short VersionBlockCodeRevisionIDE = 2;

        /// <summary>
        /// Sizes block code.
        /// </summary>
        public const short ApplicationSizesInfo = 957; //0x03BD;
        /// <summary>
        /// Sizes block subcode.
        /// </summary>
        public const short ApplicationSizeSubcode = 1;
    }
}
