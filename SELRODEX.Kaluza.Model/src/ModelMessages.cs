namespace SELRODEX.Kaluza.Model {
    using SELRODEX.Kaluza.Core;
    using System;
    using System.Globalization;

    /// <summary>
    /// Provides a set of methods used to create errors and warnings.
    /// </summary>
    public static class ModelMessages {

        #region ErrorCodeBaseAndOffsets

        /// <summary>
        /// Defines the base error code constant for the model assembly.
        /// </summary>
        public const Int32 MessageBase = 16000;

        /// <summary>
        /// Defines the constant for <see cref="AlreadyExists1(String)"/>.
        /// </summary>
        public const Int32 AlreadyExistsCode1 = MessageBase + 0;

        /// <summary>
        /// Defines the constant for <see cref="AppHeaderEmpty(String)"/>.
        /// </summary>
        public const Int32 AppHeaderEmptyCode = MessageBase + 1;

        /// <summary>
        /// Defines the constant for <see cref="AppHeaderInvalid(String)"/>.
        /// </summary>
        public const Int32 AppHeaderInvalidCode = MessageBase + 2;

        /// <summary>
        /// Defines the constant for <see cref="AppHeaderUnknownVersion(String)"/>.
        /// </summary>
        public const Int32 AppHeaderUnknownVersionCode = MessageBase + 3;

        /// <summary>
        /// Defines the constant for <see cref="EmptyFormula()"/>.
        /// </summary>
        public const Int32 EmptyFormulaCode = MessageBase + 4;

        /// <summary>
        /// Defines the constant for <see cref="InvalidExpression(Int32, String)"/>.
        /// </summary>
        public const Int32 InvalidExpressionCode = MessageBase + 5;

        /// <summary>
        /// Defines the constant for <see cref="InvalidFormulaText(Int32, String)"/>.
        /// </summary>
        public const Int32 InvalidFormulaTextCode = MessageBase + 6;

        /// <summary>
        /// Defines the constant for <see cref="MissingGateInFormula(String)"/>.
        /// </summary>
        public const Int32 MissingGateInFormulaCode = MessageBase + 7;

        /// <summary>
        /// Defines the constant for <see cref="MissingParenthesisInFormula1(Int32, String)"/>.
        /// </summary>
        public const Int32 MissingParenthesisInFormulaCode1 = MessageBase + 8;

        /// <summary>
        /// Defines the constant for <see cref="UnknownFormulaError()"/>.
        /// </summary>
        public const Int32 UnknownFormulaErrorCode = MessageBase + 9;

        /// <summary>
        /// Defines the constant for <see cref="UnterminatedQuote(Int32, String)"/>.
        /// </summary>
        public const Int32 UnterminatedQuoteCode = MessageBase + 10;

        /// <summary>
        /// Defines the constant for <see cref="CannotReadEntry(String, String)"/>.
        /// </summary>
        public const Int32 CannotReadEntryCode = MessageBase + 11;

        /// <summary>
        /// Defines the constant for <see cref="ColumnAlreadyExists(String)"/>.
        /// </summary>
        public const Int32 ColumnAlreadyExistsCode = MessageBase + 12;

        /// <summary>
        /// Defines the constant for <see cref="DirNotEmpty(String)"/>.
        /// </summary>
        public const Int32 DirNotEmptyCode = MessageBase + 13;

        /// <summary>
        /// Defines the constant for <see cref="FileNotFound1(String)"/>.
        /// </summary>
        public const Int32 FileNotFoundCode1 = MessageBase + 14;

        /// <summary>
        /// Defines the constant for <see cref="GateAlreadyExistsInCollection(String)"/>.
        /// </summary>
        public const Int32 GateAlreadyExistsInCollectionCode = MessageBase + 15;

        /// <summary>
        /// Defines the constant for <see cref="GateAlreadyExistsInProtocol(String)"/>.
        /// </summary>
        public const Int32 GateAlreadyExistsInProtocolCode = MessageBase + 16;

        /// <summary>
        /// Defines the constant for <see cref="ConstituentGateError(String)"/>.
        /// </summary>
        public const Int32 ConstituentGateErrorCode = MessageBase + 17;

        /// <summary>
        /// Defines the constant for <see cref="InputGateError(String, String)"/>.
        /// </summary>
        public const Int32 InputGateErrorCode = MessageBase + 18;

        /// <summary>
        /// Defines the constant for <see cref="UndefinedParametersInGate(String)"/>.
        /// </summary>
        public const Int32 UndefinedParametersInGateCode = MessageBase + 19;

        /// <summary>
        /// Defines the constant for <see cref="GateInvolvedInCycle(String)"/>.
        /// </summary>
        public const Int32 GateInvolvedInCycleCode = MessageBase + 20;

        /// <summary>
        /// Defines the constant for <see cref="TooManyTerminalsInGate1(String)"/>.
        /// </summary>
        public const Int32 TooManyTerminalsInGateCode1 = MessageBase + 22;

        /// <summary>
        /// Defines the constant for <see cref="InvalidName(String)"/>.
        /// </summary>
        public const Int32 InvalidNameCode = MessageBase + 23;

        /// <summary>
        /// Defines the constant for <see cref="MarkerAlreadyExists(String)"/>.
        /// </summary>
        public const Int32 MarkerAlreadyExistsCode = MessageBase + 24;

        /// <summary>
        /// Defines the constant for <see cref="NoSegmentsToAppend()"/>.
        /// </summary>
        public const Int32 NoSegmentsToAppendCode = MessageBase + 25;

        /// <summary>
        /// Defines the constant for <see cref="ParameterCountMismatch()"/>.
        /// </summary>
        public const Int32 ParameterCountMismatchCode = MessageBase + 26;

        /// <summary>
        /// Defines the constant for <see cref="ParameterLogBaseMismatch(Int32)"/>.
        /// </summary>
        public const Int32 ParameterLogBaseMismatchCode = MessageBase + 27;

        /// <summary>
        /// Defines the constant for <see cref="ParameterLogDecadesMismatch(Int32)"/>.
        /// </summary>
        public const Int32 ParameterLogDecadesMismatchCode = MessageBase + 28;

        /// <summary>
        /// Defines the constant for <see cref="ParameterNameMismatch(Int32)"/>.
        /// </summary>
        public const Int32 ParameterNameMismatchCode = MessageBase + 29;

        /// <summary>
        /// Defines the constant for <see cref="ParameterRangeMismatch(Int32)"/>.
        /// </summary>
        public const Int32 ParameterRangeMismatchCode = MessageBase + 30;

        /// <summary>
        /// Defines the constant for <see cref="ParameterScaleMismatch(Int32)"/>.
        /// </summary>
        public const Int32 ParameterScaleMismatchCode = MessageBase + 31;

        /// <summary>
        /// Defines the constant for <see cref="PathNotFound1(String)"/>.
        /// </summary>
        public const Int32 PathNotFoundCode1 = MessageBase + 32;

        /// <summary>
        /// Defines the constant for <see cref="SharingViolation1(String)"/>.
        /// </summary>
        public const Int32 SharingViolationCode1 = MessageBase + 33;

        /// <summary>
        /// Defines the constant for <see cref="SheetAlreadyExists(String)"/>.
        /// </summary>
        public const Int32 SheetAlreadyExistsCode = MessageBase + 34;

        /// <summary>
        /// Defines the constant for <see cref="SourceCompensationMismatch()"/>.
        /// </summary>
        public const Int32 SourceCompensationMismatchCode = MessageBase + 35;

        /// <summary>
        /// Defines the constant for <see cref="SpilloverInvalid()"/>.
        /// </summary>
        public const Int32 SpilloverInvalidCode = MessageBase + 36;

        /// <summary>
        /// Defines the constant for <see cref="SpilloverOutOfRange(Int32, Int32, Double)"/>.
        /// </summary>
        public const Int32 SpilloverOutOfRangeCode = MessageBase + 37;

        /// <summary>
        /// Defines the constant for <see cref="TooManyAnnotations()"/>.
        /// </summary>
        public const Int32 TooManyAnnotationsCode = MessageBase + 38;

        /// <summary>
        /// Defines the constant for <see cref="TooManyLayers()"/>.
        /// </summary>
        public const Int32 TooManyLayersCode = MessageBase + 42;

        /// <summary>
        /// Defines the constant for <see cref="TooManyMarkers()"/>.
        /// </summary>
        public const Int32 TooManyMarkersCode = MessageBase + 43;

        /// <summary>
        /// Defines the constant for <see cref="TooManyPoints()"/>.
        /// </summary>
        public const Int32 TooManyPointsCode = MessageBase + 44;

        /// <summary>
        /// Defines the constant for <see cref="TooManySegments()"/>.
        /// </summary>
        public const Int32 TooManySegmentsCode = MessageBase + 45;
 
        /// <summary>
        /// Defines the constant for <see cref="TooManySheetItemsOnSheet()"/>.
        /// </summary>
        public const Int32 TooManySheetItemsOnSheetCode = MessageBase + 47;

        /// <summary>
        /// Defines the constant for <see cref="TooManySheets()"/>.
        /// </summary>
        public const Int32 TooManySheetsCode = MessageBase + 48;
 
        /// <summary>
        /// Defines the constant for <see cref="TooManyTreePlotGates()"/>.
        /// </summary>
        public const Int32 TooManyTreePlotGatesCode = MessageBase + 49;

        /// <summary>
        /// Defines the constant for <see cref="UnexpectedLoadError(String, Int32, Exception)"/>.
        /// </summary>
        public const Int32 UnexpectedLoadErrorCode = MessageBase + 50;

        /// <summary>
        /// Defines the constant for <see cref="UnrecognizedFileType(String)"/>.
        /// </summary>
        public const Int32 UnrecognizedFileTypeCode = MessageBase + 51;
 
        /// <summary>
        /// Defines the constant for <see cref="ValidationEmpty()"/>.
        /// </summary>
        public const Int32 ValidationEmptyCode = MessageBase + 52;

        /// <summary>
        /// Defines the constant for <see cref="ValidationInvalidCharacters()"/>.
        /// </summary>
        public const Int32 ValidationInvalidCharactersCode = MessageBase + 53;

        /// <summary>
        /// Defines the constant for <see cref="ValidationLeadingSpace()"/>.
        /// </summary>
        public const Int32 ValidationLeadingSpaceCode = MessageBase + 54;

        /// <summary>
        /// Defines the constant for <see cref="ValidationTrailingSpace()"/>.
        /// </summary>
        public const Int32 ValidationTrailingSpaceCode = MessageBase + 55;

        /// <summary>
        /// Defines the constant for <see cref="ValidationValueAlreadyExists()"/>.
        /// </summary>
        public const Int32 ValidationValueAlreadyExistsCode = MessageBase + 56;

        /// <summary>
        /// Defines the constant for <see cref="VersionMismatch(String)"/>.
        /// </summary>
        public const Int32 VersionMismatchCode = MessageBase + 57;

        /// <summary>
        /// Defines the constant for <see cref="CopyGateConstraintGateMissing(String)"/>.
        /// </summary>
        public const Int32 CopyGateConstraintGateMissingCode = MessageBase + 61;

        /// <summary>
        /// Defines the constant for <see cref="CopyGateTransformationMissing(String)"/>.
        /// </summary>
        public const Int32 CopyGateTransformationMissingCode = MessageBase + 63;

        /// <summary>
        /// Defines the constant for <see cref="DeviceNotReady(String, Exception)"/>.
        /// </summary>
        public const Int32 DeviceNotReadyCode = MessageBase + 66;

        /// <summary>
        /// Defines the constant for <see cref="AxisAlreadyExistsInRadarPlotSheetItem(String)"/>
        /// </summary>
        public const Int32 AxisAlreadyExistsInRadarPlotSheetItemCode = MessageBase +67;
        
        /// <summary>
        /// Defines the constant for <see cref="TooManyAxes()"/>.
        /// </summary>
        public const Int32 TooManyAxesCode = MessageBase + 68;

        /// <summary>
        /// Defines the constant for <see cref="CannotSaveEmptyCompensation()"/>.
        /// </summary>
        public const Int32 CannotSaveEmptyCompensationCode = MessageBase + 69;

        /// <summary>
        /// Defines the constant for <see cref="CannotLoadWorklistFull(String)"/>
        /// </summary>
        public const Int32 CannotLoadWorklistFullCode = MessageBase + 70;

        /// <summary>
        /// Defines the constant for <see cref="DiskIsFull()"/>
        /// </summary>
        public const Int32 DiskIsFullCode = MessageBase + 71;

        /// <summary>
        /// Defines the constant for <see cref="InsufficientMemory()"/>
        /// </summary>
        public const Int32 InsufficientMemoryCode = MessageBase + 72;

        /// <summary>
        /// Defines the constant for <see cref="UnexpectedZipError1(String, String)"/>
        /// </summary>
        public const Int32 UnexpectedZipErrorCode1 = MessageBase + 73;

        /// <summary>
        /// Defines the constant for <see cref="TooManyCorrelationSeries()"/>.
        /// </summary>
        public const Int32 TooManyCorrelationSeriesCode = MessageBase + 74;

        /// <summary>
        /// Defines the constant for <see cref="FunctionDoesNotExist(String)"/>.
        /// </summary>
        public const Int32 FunctionDoesNotExistCode = MessageBase + 76;

        /// <summary>
        /// Defines the constant for <see cref="NoFunctionMatchingArgumentCount(String, Int32)"/>.
        /// </summary>
        public const Int32 NoFunctionMatchingArgumentCountCode = MessageBase + 78;

        /// <summary>
        /// Defines the constant for <see cref="NoFunctionMatchingArgumentTypes(String)"/>.
        /// </summary>
        public const Int32 NoFunctionMatchingArgumentTypesCode = MessageBase + 79;

        /// <summary>
        /// Defines the constant for <see cref="NullFunctionArgument(String, Int32)"/>.
        /// </summary>
        public const Int32 NullFunctionArgumentCode = MessageBase + 80;

        /// <summary>
        /// Defines the constant for <see cref="UnexpectedReturnType()"/>.
        /// </summary>
        public const Int32 UnexpectedReturnTypeCode = MessageBase + 81;

        /// <summary>
        /// Defines the constant for <see cref="DivideByZero()"/>.
        /// </summary>
        public const Int32 DivideByZeroCode = MessageBase + 82;

        /// <summary>
        /// Defines the constant for <see cref="MissingDataSetInSimpleProtocol(Int32)"/>.
        /// </summary>
        public const Int32 MissingDataSetInSimpleProtocolCode = MessageBase + 83;

        /// <summary>
        /// Defines the constant for <see cref="MissingParameterInFormula(String)"/>.
        /// </summary>
        public const Int32 MissingParameterInFormulaCode = MessageBase + 84;

        /// <summary>
        /// Defines the constant for <see cref="MissingDataSetInCompositeProtocol(Int32, Int32, Int32)"/>.
        /// </summary>
        public const Int32 MissingDataSetInCompositeProtocolCode = MessageBase + 85;

        /// <summary>
        /// Defines the constant for <see cref="MissingKeywordInCompositeFormula(String, Int32)"/>.
        /// </summary>
        public const Int32 MissingKeywordInCompositeFormulaCode = MessageBase + 86;

        /// <summary>
        /// Defines the constant for <see cref="MissingKeywordInSimpleFormula(String)"/>.
        /// </summary>
        public const Int32 MissingKeywordInSimpleFormulaCode = MessageBase + 87;

        /// <summary>
        /// Defines the constant for <see cref="MissingGateInCompositeProtocol(String, Int32)"/>.
        /// </summary>
        public const Int32 MissingGateInCompositeProtocolCode = MessageBase + 88;

        /// <summary>
        /// Defines the constant for <see cref="MissingGateInSimpleProtocol(String)"/>.
        /// </summary>
        public const Int32 MissingGateInSimpleProtocolCode = MessageBase + 89;

        /// <summary>
        /// Defines the constant for <see cref="VersionAlpha(String, String)"/>.
        /// </summary>
        public const Int32 VersionAlphaCode = MessageBase + 90;

        /// <summary>
        /// Defines the constant for <see cref="VersionFuture(String)"/>.
        /// </summary>
        public const Int32 VersionFutureCode = MessageBase + 91;

        /// <summary>
        /// Defines the constant for <see cref="VersionDevelopment(String, String)"/>.
        /// </summary>
        public const Int32 VersionDevelopmentCode = MessageBase + 92;

        /// <summary>
        /// Defines the constant for <see cref="VersionPrototype(String, String)"/>.
        /// </summary>
        public const Int32 VersionPrototypeCode = MessageBase + 93;

        /// <summary>
        /// Defines the constant for <see cref="TooManyEventsToLoad(Int64, Int64)"/>.
        /// </summary>
        public const Int32 TooManyEventsToLoadCode = MessageBase + 94;

        /// <summary>
        /// Defines the constant for <see cref="TooManyEventsToAppend(Int64, Int64)"/>.
        /// </summary>
        public const Int32 TooManyEventsToAppendCode = MessageBase + 95;

        /// <summary>
        /// Defines the constant for <see cref="FindTextNotFound(String, String)"/>.
        /// </summary>
        public const Int32 FindTextNotFoundCode = MessageBase + 96; 
    
        /// <summary>
        /// Defines the constant for <see cref="FindInvalidStartPosition()"/>.
        /// </summary>
        public const Int32 FindInvalidStartPositionCode = MessageBase + 97;

        /// <summary>
        /// Defines the constant for <see cref="CannotSavePermission(String)"/>
        /// </summary>
        public const Int32 CannotSavePermissionCode = MessageBase + 98;

        /// <summary>
        /// Defines the constant for <see cref="PathNotFound2(String, Exception)"/>
        /// </summary>
        public const Int32 PathNotFoundCode2 = MessageBase + 99;

        /// <summary>
        /// Defines the constant for <see cref="AlreadyExists2(String)"/>
        /// </summary>
        public const Int32 AlreadyExistsCode2 = MessageBase + 100;

        /// <summary>
        /// Defines the constant for <see cref="FileNotFound2(String, Exception)"/>
        /// </summary>
        public const Int32 FileNotFoundCode2 = MessageBase + 102;

        /// <summary>
        /// Defines the constant for <see cref="MidInvalidStartPosition"/>.
        /// </summary>
        public const Int32 MidInvalidStartPositionCode = MessageBase + 103;

        /// <summary>
        /// Defines the constant for <see cref="MissingParenthesisInFormula2"/>.
        /// </summary>
        public const Int32 MissingParenthesisInFormulaCode2 = MessageBase + 106;

        /// <summary>
        /// Defines the constant for <see cref="SharingViolation2"/>.
        /// </summary>
        public const Int32 SharingViolationCode2 = MessageBase + 107;

        /// <summary>
        /// Defines the constant for <see cref="TooManyTerminalsInGate2"/>.
        /// </summary>
        public const Int32 TooManyTerminalsInGateCode2 = MessageBase + 109;

        /// <summary>
        /// Defines the constant for <see cref="UnexpectedZipError2(String)"/>
        /// </summary>
        public const Int32 UnexpectedZipErrorCode2 = MessageBase + 110;

        /// <summary>
        /// Defines the constant for <see cref="UnexpectedZipError3"/>
        /// </summary>
        public const Int32 UnexpectedZipErrorCode3 = MessageBase + 111;

        /// <summary>
        /// Defines the constant for <see cref="UnexpectedWindowsError"/>
        /// </summary>
        public const Int32 UnexpectedWindowsErrorCode = MessageBase + 112;

        /// <summary>
        /// Defines the constant for <see cref="CannotSetFileAttribute"/>
        /// </summary>
        public const Int32 CannotSetFileAttributeCode = MessageBase + 113;

        /// <summary>
        /// Defines the constant for <see cref="FormulaPrepareInsufficientMemory()"/>
        /// </summary>
        public const Int32 FormulaPrepareInsufficientMemoryCode = MessageBase + 114;

        /// <summary>
        /// Defines the constant for <see cref="FormulaPrepareUnexpectedError()"/>
        /// </summary>
        public const Int32 FormulaPrepareUnexpectedErrorCode = MessageBase + 115;

        /// <summary>
        /// Defines the constant for <see cref="FormulaEvaluateInsufficientMemory()"/>
        /// </summary>
        public const Int32 FormulaEvaluateInsufficientMemoryCode = MessageBase + 116;

        /// <summary>
        /// Defines the constant for <see cref="FormulaEvaluateUnexpectedError()"/>
        /// </summary>
        public const Int32 FormulaEvaluateUnexpectedErrorCode = MessageBase + 117;

        /// <summary>
        /// Defines the constant for <see cref="OriginalDataSetNotAvailable()"/>
        /// </summary>
        public const Int32 OriginalDataSetNotAvailableCode = MessageBase + 118;

        /// <summary>
        /// Defines the constant for <see cref="OriginalImageNotAvailable()"/>
        /// </summary>
        public const Int32 OriginalImageNotAvailableCode = MessageBase + 119;

        /// <summary>
        /// Defines the constant for <see cref="FormulaTooComplex()"/>
        /// </summary>
        public const Int32 FormulaTooComplexCode = MessageBase + 120;

        /// <summary>
        /// Defines the constant for <see cref="VersionBeta(String, String)"/>.
        /// </summary>
        public const Int32 VersionBetaCode = MessageBase + 121;

        /// <summary>
        /// Defines the constant for <see cref="NameDuplicated(String)"/>.
        /// </summary>
        public const Int32 NameDuplicatedCode = MessageBase + 122;

        /// <summary>
        /// Defines the constant for <see cref="NameEmpty()"/>.
        /// </summary>
        public const Int32 NameEmptyCode = MessageBase + 123;

        /// <summary>
        /// Defines the constant for <see cref="MissingScaleInFormula(String)"/>.
        /// </summary>
        public const Int32 MissingScaleInFormulaCode = MessageBase + 124;

        /// <summary>
        /// Defines the constant for <see cref="UnableToCreateSegmentGates()"/>.
        /// </summary>
        public const Int32 UnableToCreateSegmentGatesCode = MessageBase + 125;

        /// <summary>
        /// Defines the constant for <see cref="ReplaceDataColumnsSize(Int32, String, Int32, String)"/>.
        /// </summary>
        public const Int32 ReplaceDataColumnsSizeErrorCode = MessageBase + 126;

        /// <summary>
        /// Defines the constant for <see cref="ReplaceDataColumnsName(String, String)"/>.
        /// </summary>
        public const Int32 ReplaceDataColumnsNameErrorCode = MessageBase + 127;

        /// <summary>
        /// Defines the constant for <see cref="NoBooleanGatesInAcquisition(String)"/>.
        /// </summary>
        public const Int32 NoBooleanGatesInAcquisitionCode = MessageBase + 128;

        /// <summary>
        /// Defines the constant for <see cref="NoCompositesInAcquisition(String)"/>.
        /// </summary>
        public const Int32 NoCompositesInAcquisitionCode = MessageBase + 129;

        /// <summary>
        /// Defines the constant for <see cref="NoContourPlotsInAcquisition(String)"/>.
        /// </summary>
        public const Int32 NoContourPlotsInAcquisitionCode = MessageBase + 130;

        /// <summary>
        /// Defines the constant for <see cref="NoMultipleSheetsInAcquisition(String)"/>.
        /// </summary>
        public const Int32 NoMultipleSheetsInAcquisitionCode = MessageBase + 131;

        /// <summary>
        /// Defines the constant for <see cref="NoRadarGatesInAcquisition(String)"/>.
        /// </summary>
        public const Int32 NoRadarGatesInAcquisitionCode = MessageBase + 132;

        /// <summary>
        /// Defines the constant for <see cref="NoReportsInAcquisition(String)"/>.
        /// </summary>
        public const Int32 NoReportsInAcquisitionCode = MessageBase + 133;
    
        /// <summary>
        /// Defines the constant for <see cref="UnexpectedZipError4()"/>
        /// </summary>
        public const Int32 UnexpectedZipErrorCode4 = MessageBase + 134;

        /// <summary>
        /// Defines the constant for <see cref="UnableToSaveCompensation"/>
        /// </summary>
        public const Int32 UnableToSaveCompensationCode = MessageBase + 135;

        /// <summary>
        /// Defines the constant for ArgumentForLogShouldBeGreaterThanZero
        /// </summary>
        public const Int32 ArgumentForLogShouldBeGreaterThanZeroCode = MessageBase + 136;

        /// <summary>
        /// Defines the constant for HingedGateCalculateError
        /// </summary>
        public const Int32 HingedGateCalculateErrorCode = MessageBase + 137;

        /// <summary>
        /// Defines the constant for StaggeredGate construct error
        /// </summary>
        public const Int32 StaggeredGateConstructErrorCode = MessageBase + 138;

        /// <summary>
        /// Defines the constant for <see cref="TooManyLines()"/>.
        /// </summary>
        public const Int32 TooManyLinesCode = MessageBase + 139;

        /// <summary>
        /// Defines the const for unable to load parameter
        /// </summary>
        public const Int32 ParameterCountLimitationCode = MessageBase + 140;

        /// <summary>
        /// Defines the const for column invalid exception
        /// </summary>
        public const Int32 ColumnInvalidCode = MessageBase + +141;

        /// <summary>
        /// The given cytostring not support or has no correspond protocol
        /// </summary>
        public const Int32 CannotFindProtocolCode = MessageBase + 142;

        /// <summary>
        /// The source string is invalid can not be identified
        /// </summary>
        public const Int32 CannotFindCytoStringCode = MessageBase + 143;

        /// <summary>
        /// Plugin exception error message body
        /// </summary>
        public const Int32 PluginErrorCode = MessageBase + 144;

        /// <summary>
        /// Common usage exception error message body
        /// </summary>
        public const Int32 CommonStringErrorCode = MessageBase + 145;

        /// <summary>
        /// It is not a NAVIOS file.
        /// </summary>
        public const Int32 NotNaviosFileTypeCode = MessageBase + 146;

        #endregion
        #region ErrorFactoryMethods
        /// <summary>
        /// The calculate of Hinged gate returns null  
        /// </summary>
        internal static ModelMessage HingedGateCalculateError() {
            // This message carries only its code and fixed text.
            return Message(HingedGateCalculateErrorCode, null, null, null, null, Properties.Resources.HingedGateCalculateError);
        }

        internal static ModelMessage StaggeredConstructErrorCode() {
            // The method is named ...Code, but it returns a message built from
            // StaggeredGateConstructErrorCode.
            return Message(StaggeredGateConstructErrorCode, null, null, null, null, Properties.Resources.StaggeredGateConstructError);
        }

        /// <summary>
        /// Generates a message that the specified <paramref name="path"/> already exists when 
        /// attempting to list the File Or folders exist in the combined directory by path 
        /// this exception is thrown when one of file or subdirectories share the 
        /// same name as the combined folder
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage AlreadyExists1(String path) {
            // The path is both stored on the message and passed as the format argument.
            // AlreadyExists2 does the same but with its own code.
            return Message(AlreadyExistsCode1, path, null, null, null, Properties.Resources.AlreadyExists, path);
        }
        
        /// <summary>
        /// Generates a message that the specified <paramref name="path"/> already exists.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage AlreadyExists2(String path) {
            // This uses the same resource as AlreadyExists1 and differs only in its code.
            return Message(AlreadyExistsCode2, path, null, null, null, Properties.Resources.AlreadyExists, path);
        }

        /// <summary>
        /// Generates a message that <c>Kaluza.kal</c> in the specified <paramref name="path"/> is empty.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage AppHeaderEmpty(String path) {
            return Message(AppHeaderEmptyCode, path, null, null, null, Properties.Resources.AppHeaderEmpty);
        }

        /// <summary>
        /// Generates a message that <c>Kaluza.kal</c> in the specified <paramref name="path"/> is invalid.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage AppHeaderInvalid(String path) {
            return Message(AppHeaderInvalidCode, path, null, null, null, Properties.Resources.AppHeaderInvalid);
        }

        /// <summary>
        /// Generates a message that <c>Kaluza.kal</c> in the specified <paramref name="path"/> has an unknown version.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage AppHeaderUnknownVersion(String path) {
            return Message(AppHeaderUnknownVersionCode, path, null, null, null, Properties.Resources.AppHeaderUnknownVersion);
        }

        internal static ModelMessage ArgumentForLogShouldBeGreaterThanZero(String functionName)
        {
            // The function name is the single format argument.
            return Message(ArgumentForLogShouldBeGreaterThanZeroCode, 
                null, null,     null, null,
                Properties.Resources.ArgumentForLogShouldBeGreaterThanZero,
                functionName);
        }
        /// <summary>
        /// Generates a message that the radarPlotAxis already exists.
        /// </summary>
        internal static ModelMessage AxisAlreadyExistsInRadarPlotSheetItem(String transformation) {
            // The transformation is the single format argument.
            return Message(AxisAlreadyExistsInRadarPlotSheetItemCode, null, null, null, null, Properties.Resources.AxisAlreadyExistsInRadarPlotSheetItem, transformation); 
        }

        /// <summary>
        /// Generates a message that the specified worklist file <paramref name="path"/> does not contain any FCS files as it is full.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage CannotLoadWorklistFull(String path) {
            return Message(CannotLoadWorklistFullCode, path, null, null, null, Properties.Resources.CannotLoadWorklistFull);
        }

        /// <summary>
        /// Generates a message that the specified <paramref name="entry"/> in <paramref name="path"/> cannot be read.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage CannotReadEntry(String path, String entry) {
            // The path and the entry are kept as properties rather than put into the text.
            return Message(CannotReadEntryCode, path, entry, null, null, Properties.Resources.CannotReadEntry);
        }

        /// <summary>
        /// Generates a message that the compensation workspace could not be saved because there
        /// are no values to save.
        /// </summary>
        internal static ModelMessage CannotSaveEmptyCompensation() {
            return Message(CannotSaveEmptyCompensationCode, null, null, null, null, Properties.Resources.SaveEmptyCompensationError);
        }

        internal static ModelMessage NotNaviosFileType()	{
            // This carries only the code and the fixed resource text.
            return Message(NotNaviosFileTypeCode, null, null, null, null, Properties.Resources.FileType_Error_NotNavios);
        }

        /// <summary>
        /// Generates a message that permission to save <paramref name="path"/> is not authorized.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage CannotSavePermission(String path) {
            return Message(CannotSavePermissionCode, path, null, null, null, Properties.Resources.CannotSavePermission, path);
        }

        /// <summary>
        /// Generates a message that the file attribute of specified <paramref name="path"/> cannot be set.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage CannotSetFileAttribute(String path) {
            return Message(CannotSetFileAttributeCode, path, null, null, null, Properties.Resources.CannotSetFileAttribute);
        }

        /// <summary>
        /// Generates a message that the column <paramref name="name"/> already exists.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage ColumnAlreadyExists(String name) {
            return Message(ColumnAlreadyExistsCode, null, null, null, null, Properties.Resources.ColumnAlreadyExists, name);
        }

        /// <summary>
        /// Generates a message that the constituent gate <paramref name="name"/> creation failed.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage ConstituentGateError(String name) {
            return Message(ConstituentGateErrorCode, null, null, null, null, Properties.Resources.ConstituentGateError, name);
        }

        /// <summary>
        /// Generates a message that the gate <paramref name="name"/>'s referenced gate does not exist.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage CopyGateConstraintGateMissing(String name) {
            return Message(CopyGateConstraintGateMissingCode, null, null, null, null, Properties.Resources.CopyGateConstraintGateMissing, name);
        }

        /// <summary>
        /// Generates a message that the gate <paramref name="name"/>'s referenced transformation does not exist.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage CopyGateTransformationMissing(String name) {
            return Message(CopyGateTransformationMissingCode, null, null, null, null, Properties.Resources.CopyGateTransformationMissing, name);
        }

        /// <summary>
        /// Generates a message that the specified <paramref name="path"/> is not ready when attempting to
        /// acquire data with an instrument driver and <paramref name="inner"/> is thrown.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage DeviceNotReady(String path, System.Exception inner) {
            // The path and the inner exception are stored as properties, and the resource text has
            // no placeholders.
            return Message(DeviceNotReadyCode, path, null, inner, null, Properties.Resources.DeviceNotReady);
        }

        /// <summary>
        /// Generates a message that an attempt was made to divide by zero.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage DivideByZero() {
            return Message(DivideByZeroCode, null, null, null, null, Properties.Resources.DivideByZero);
        }

        /// <summary>
        /// Generates a message that removing the specified <paramref name="path"/> failed because it is
        /// not empty.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage DirNotEmpty(String path) {
            return Message(DirNotEmptyCode, path, null, null, null, Properties.Resources.DirNotEmpty);
        }

        /// <summary>
        /// Generates a message that there is not enough space on the disk.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage DiskIsFull() {
            return Message(DiskIsFullCode, null, null, null, null, Properties.Resources.DiskIsFull);
        }

        /// <summary>
        /// Generates a message that the formula is empty.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage EmptyFormula() {
            return Message(EmptyFormulaCode, null, null, null, null, Properties.Resources.EmptyFormula);
        }

        /// <summary>
        /// Generates a message that the specified <paramref name="path"/> cannot be found.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage FileNotFound1(String path) {
            // FileNotFound2 shares this text, and the two are distinguished by their code and by
            // the attached inner exception.
            return Message(FileNotFoundCode1, path, null, null, null, Properties.Resources.FileNotFound);
        }

        /// <summary>
        /// Generates a message that the specified <paramref name="path"/> cannot be found and <paramref name="inner"/>
        /// is thrown.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage FileNotFound2(String path, System.Exception inner) {
            // The inner exception is attached to the message, while the text matches
            // FileNotFound1.
            return Message(FileNotFoundCode2, path, null, inner, null, Properties.Resources.FileNotFound);
        }

        /// <summary>
        /// Generates a message that the find start position was invalid.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage FindInvalidStartPosition() {
            // The text matches MidInvalidStartPosition; the code tells the find case apart from
            // the mid case.
            return Message(FindInvalidStartPositionCode, null, null, null, null, Properties.Resources.InvalidStartPosition);
        }

        /// <summary>
        /// Generates a message that the find <paramref name="text"/> was not found in <paramref name="within"/>.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage FindTextNotFound(String text, String within) {
            // The searched text is passed first and the text it was searched within second.
            return Message(FindTextNotFoundCode, null, null, null, null, Properties.Resources.FindTextNotFound, text, within);
        }

        /// <summary>
        /// Generates a message that there is not enough memory to evaluate the formula.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage FormulaEvaluateInsufficientMemory() {
            return Message(FormulaEvaluateInsufficientMemoryCode, null, null, null, null, Properties.Resources.FormulaEvaluateInsufficientMemory);
        }

        /// <summary>
        /// Generates a message that an unexpected error occurred while evaluating the formula.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage FormulaEvaluateUnexpectedError() {
            return Message(FormulaEvaluateUnexpectedErrorCode, null, null, null, null, Properties.Resources.FormulaEvaluateUnexpectedError);
        }

        /// <summary>
        /// Generates a message that there is not enough memory to prepare the formula.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage FormulaPrepareInsufficientMemory() {
            return Message(FormulaPrepareInsufficientMemoryCode, null, null, null, null, Properties.Resources.FormulaPrepareInsufficientMemory);
        }

        /// <summary>
        /// Generates a message that an unexpected error occurred while preparing the formula.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage FormulaPrepareUnexpectedError() {
            return Message(FormulaPrepareUnexpectedErrorCode, null, null, null, null, Properties.Resources.FormulaPrepareUnexpectedError);
        }

        /// <summary>
        /// Generates a message that the formula exceeds the complexity limits.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage FormulaTooComplex() {
            return Message(FormulaTooComplexCode, null, null, null, null, Properties.Resources.FormulaTooComplex);
        }

        /// <summary>
        /// Generates a message that the function <paramref name="name"/> does not exist.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage FunctionDoesNotExist(String name) {
            return Message(FunctionDoesNotExistCode, null, null, null, null, Properties.Resources.FunctionDoesNotExist, name);
        }

        /// <summary>
        /// Generates a message that the gate <paramref name="name"/> already exists in the collection.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage GateAlreadyExistsInCollection(String name) {
            return Message(GateAlreadyExistsInCollectionCode, null, null, null, null, Properties.Resources.GateAlreadyExistsInCollection, name);
        }

        /// <summary>
        /// Generates a message that the gate <paramref name="name"/> already exists in the protocol.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage GateAlreadyExistsInProtocol(String name) {
            return Message(GateAlreadyExistsInProtocolCode, null, null, null, null, Properties.Resources.GateAlreadyExistsInProtocol, name);
        }

        /// <summary>
        /// Generates a message that a cycle was detected in gate <paramref name="name"/>.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage GateInvolvedInCycle(String name) {
            return Message(GateInvolvedInCycleCode, null, null, null, null, Properties.Resources.GateInvolvedInCycle, name);
        }

        /// <summary>
        /// Generates a message that the input <paramref name="input"/> is invalid in gate <paramref name="name"/> .
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage InputGateError(String name, String input) {
            // The gate name is passed first and the invalid input second.
            return Message(InputGateErrorCode, null, null, null, null, Properties.Resources.InputGateError, name, input);
        }

        /// <summary>
        /// Generates a message that there is not enough memory to perform the requested operation.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage InsufficientMemory() {
            return Message(InsufficientMemoryCode, null, null, null, null, Properties.Resources.InsufficientMemory);
        }

        /// <summary>
        /// Generates a message that a formula expression was invalid at position <paramref name="position"/>
        /// and the token string is <paramref name="token"/> .
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage InvalidExpression(Int32 position, String token) {
            // The position is passed before the token. InvalidFormulaText and UnterminatedQuote
            // use the same order.
            return Message(InvalidExpressionCode, null, null, null, null, Properties.Resources.InvalidExpression, position, token);
        }

        /// <summary>
        /// Generates a message that some text in a formula expression was invalid at <paramref name="position"/>
        /// in the specified <paramref name="token"/>.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage InvalidFormulaText(Int32 position, String token) {
            return Message(InvalidFormulaTextCode, null, null, null, null, Properties.Resources.InvalidFormulaText, position, token);
        }

        /// <summary>
        /// Generates a message that the specified <paramref name="path"/> has an invalid name.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage InvalidName(String path) {
            return Message(InvalidNameCode, path, null, null, null, Properties.Resources.InvalidName);
        }

        /// <summary>
        /// Generates a message that the marker <paramref name="name"/> already exists.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage MarkerAlreadyExists(String name) {
            return Message(MarkerAlreadyExistsCode, null, null, null, null, Properties.Resources.MarkerAlreadyExists, name);
        }

        /// <summary>
        /// Generates a message that the find start position was invalid.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage MidInvalidStartPosition() {
            // This shares the InvalidStartPosition resource with FindInvalidStartPosition, and
            // only the code distinguishes the two messages.
            return Message(MidInvalidStartPositionCode, null, null, null, null, Properties.Resources.InvalidStartPosition);
        }

        /// <summary>
        /// Generates a message that parameters in composite protocol <paramref name="index"/> must have dataset
        /// number between <paramref name="lower"/> and <paramref name="upper"/>.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage MissingDataSetInCompositeProtocol(int index, int lower, int upper) {
            // The index and the lower and upper bounds are passed in that order to the format.
            return Message(MissingDataSetInCompositeProtocolCode, null, null, null, null, Properties.Resources.MissingDataSetInCompositeProtocol, index, lower, upper);
        }

        /// <summary>
        /// Generates a message that parameters in simple protocol <paramref name="index"/> must have DataSet = 0.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage MissingDataSetInSimpleProtocol(Int32 index) {
            return Message(MissingDataSetInSimpleProtocolCode, null, null, null, null, Properties.Resources.MissingDataSetInSimpleProtocol, index);
        }

        /// <summary>
        /// Generates a message that the gate <paramref name="name"/> is not defined in formula.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage MissingGateInFormula(String name) {
            return Message(MissingGateInFormulaCode, null, null, null, null, Properties.Resources.MissingGateInFormula, name);
        }

        /// <summary>
        /// Generates a message that the gate <paramref name="name"/> in datasetI <paramref name="ds"/> is missing in composite protocol .
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage MissingGateInCompositeProtocol(String name, Int32 ds) {
            // The gate name is passed first and the data set number second.
            return Message(MissingGateInCompositeProtocolCode, null, null, null, null, Properties.Resources.MissingGateInCompositeProtocol, name, ds);
        }

        /// <summary>
        /// Generates a message that the gate <paramref name="name"/> is missing in Sim protocol .
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage MissingGateInSimpleProtocol(String name) {
            return Message(MissingGateInSimpleProtocolCode, null, null, null, null, Properties.Resources.MissingGateInSimpleProtocol, name);
        }

        /// <summary>
        /// Generates a message that the keyword <paramref name="name"/> is missing in simple formula .
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage MissingKeywordInSimpleFormula(String name) {
            return Message(MissingKeywordInSimpleFormulaCode, null, null, null, null, Properties.Resources.MissingKeywordInSimpleFormula, name);
        }

        /// <summary>
        /// Generates a message that the keyword <paramref name="name"/> in datasetI <paramref name="ds"/> is missing in composite formula .
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage MissingKeywordInCompositeFormula(String name, Int32 ds) {
            // The keyword name is passed first and the data set number second.
            return Message(MissingKeywordInCompositeFormulaCode, null, null, null, null, Properties.Resources.MissingKeywordInCompositeFormula, name, ds);
        }

        /// <summary>
        /// Generates a message that the parameter <paramref name="name"/> is missing in Parameters .
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage MissingParameterInFormula(String name) {
            return Message(MissingParameterInFormulaCode, null, null, null, null, Properties.Resources.MissingParameterInFormula, name);
        }

        /// <summary>
        /// Generates a message that parentheses were mismatched at position <paramref name="position"/>
        /// in the specified <paramref name="token"/>.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage MissingParenthesisInFormula1(Int32 position, String token) {
            // MissingParenthesisInFormula2 uses the same text, and its code tells the two call
            // sites apart.
            return Message(MissingParenthesisInFormulaCode1, null, null, null, null, Properties.Resources.MissingParenthesisInFormula, position, token);
        }

        /// <summary>
        /// Generates a message that parentheses were mismatched at position <paramref name="position"/>
        /// in the specified <paramref name="token"/>.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage MissingParenthesisInFormula2(Int32 position, String token) {
            // This is identical to variant 1 apart from its code.
            return Message(MissingParenthesisInFormulaCode2, null, null, null, null, Properties.Resources.MissingParenthesisInFormula, position, token);
        }

        /// <summary>
        /// Generates a message that the scale of parameter <paramref name="scale"/> is missing in the formula.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage MissingScaleInFormula(String scale) {
            return Message(MissingScaleInFormulaCode, null, null, null, null, Properties.Resources.MissingScaleInFormula, scale);
        }

        /// <summary>
        /// Generates a message that the name <paramref name="name"/> is duplicated.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage NameDuplicated(String name) {
            return Message(NameDuplicatedCode, null, null, null, null, Properties.Resources.NameDuplicated, name);
        }

        /// <summary>
        /// Generates a message that the name was not supplied.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage NameEmpty() {
            return Message(NameEmptyCode, null, null, null, null, Properties.Resources.NameEmpty);
        }

        /// <summary>
        /// Generates a message that the specified <paramref name="path"/> does not contain any desired contents.
        /// </summary>
        internal static ModelMessage NoBooleanGatesInAcquisition(String path) {
            return Message(NoBooleanGatesInAcquisitionCode, path, null, null, null, Properties.Resources.NoBooleanGatesInAcquisition); 
        }

        /// <summary>
        /// Generates a message that the specified <paramref name="path"/> does not contain any desired contents.
        /// </summary>
        internal static ModelMessage NoCompositesInAcquisition(String path) {
            return Message(NoCompositesInAcquisitionCode, path, null, null, null, Properties.Resources.NoCompositesInAcquisition); 
        }

        /// <summary>
        /// Generates a message that the specified <paramref name="path"/> does not contain any desired contents.
        /// </summary>
        internal static ModelMessage NoContourPlotsInAcquisition(String path) {
            return Message(NoContourPlotsInAcquisitionCode, path, null, null, null, Properties.Resources.NoContourPlotsInAcquisition); 
        }

        /// <summary>
        /// Generates a message that no functions in the library match the specified <paramref name="name"/>
        /// and the given <paramref name="count"/> of arguments.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage NoFunctionMatchingArgumentCount(String name, Int32 count) {
            // Chooses a singular or plural resource by the argument count, so a count of exactly 1
            // uses the singular wording. Every other count, including 0 and negative values, uses
            // the plural form. The same count is still passed as a format argument in both cases.
            String format = (count == 1) ? 
                SELRODEX.Kaluza.Model.Properties.Resources.NoFunctionMatchingArgumentCountSingle :
                SELRODEX.Kaluza.Model.Properties.Resources.NoFunctionMatchingArgumentCount;
            return Message(NoFunctionMatchingArgumentCountCode, null, null, null, null, format, name, count);
        }

        /// <summary>
        /// Generates a message that no functions in the library match the specified <paramref name="name"/>
        /// and the argument types.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage NoFunctionMatchingArgumentTypes(String name) {
            return Message(NoFunctionMatchingArgumentTypesCode, null, null, null, null, Properties.Resources.NoFunctionMatchingArgumentTypes, name);
        }

        /// <summary>
        /// Generates a message that a function argument <paramref name="index"/> was null
        /// when evaluating the specified <paramref name="name"/> function.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage NullFunctionArgument(String name, Int32 index) {
            // The function name is passed first and the argument index second. The index is not
            // made one-based here.
            return Message(NullFunctionArgumentCode, null, null, null, null, Properties.Resources.NullFunctionArgument, name, index);
        }

        /// <summary>
        /// Generates a message that the specified <paramref name="path"/> does not contain any desired contents.
        /// </summary>
        internal static ModelMessage NoMultipleSheetsInAcquisition(String path) {
            return Message(NoMultipleSheetsInAcquisitionCode, path, null, null, null, Properties.Resources.NoMultipleSheetsInAcquisition); 
        }

        /// <summary>
        /// Generates a message that the specified <paramref name="path"/> does not contain any desired contents.
        /// </summary>
        internal static ModelMessage NoRadarGatesInAcquisition(String path) {
            return Message(NoRadarGatesInAcquisitionCode, path, null, null, null, Properties.Resources.NoRadarGatesInAcquisition); 
        }

        /// <summary>
        /// Generates a message that the specified <paramref name="path"/> does not contain any desired contents.
        /// </summary>
        internal static ModelMessage NoReportsInAcquisition(String path) {
            return Message(NoReportsInAcquisitionCode, path, null, null, null, Properties.Resources.NoReportsInAcquisition);
        }

        /// <summary>
        /// Generates a message that there are no file segments to append.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage NoSegmentsToAppend() {
            return Message(NoSegmentsToAppendCode, null, null, null, null, Properties.Resources.NoSegmentsToAppend);
        }

        /// <summary>
        /// Generates a message that the original data set is not available.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage OriginalDataSetNotAvailable() {
            return Message(OriginalDataSetNotAvailableCode, null, null, null, null, Properties.Resources.OriginalDataSetNotAvailable);
        }

        /// <summary>
        /// Generates a message that the class map or overlay map in was not found.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage OriginalImageNotAvailable() {
            return Message(OriginalImageNotAvailableCode, null, null, null, null, Properties.Resources.OriginalImageNotAvailable);
        }

        /// <summary>
        /// Generates a message that the parameter counts mismatch.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage ParameterCountMismatch() {
            return Message(ParameterCountMismatchCode, null, null, null, null, Properties.Resources.ParameterCountMismatch);
        }

        /// <summary>
        /// Generates a message that parameter logBase mismatch at <paramref name="index"/>.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage ParameterLogBaseMismatch(Int32 index) {
            // The index is converted with OneBased before formatting, so the user sees one-based
            // parameter positions. The same applies to the other Parameter*Mismatch methods.
            return Message(ParameterLogBaseMismatchCode, null, null, null, null, Properties.Resources.ParameterLogBaseMismatch, OneBased(index));
        }

        /// <summary>
        /// Generates a message that parameter logDecades mismatch at <paramref name="index"/>.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage ParameterLogDecadesMismatch(Int32 index) {
            return Message(ParameterLogDecadesMismatchCode, null, null, null, null, Properties.Resources.ParameterLogDecadesMismatch, OneBased(index));
        }

        /// <summary>
        /// Generates a message that parameter name mismatch at <paramref name="index"/>.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage ParameterNameMismatch(Int32 index) {
            return Message(ParameterNameMismatchCode, null, null, null, null, Properties.Resources.ParameterNameMismatch, OneBased(index));
        }

        /// <summary>
        /// Generates a message that parameter range mismatch at <paramref name="index"/>.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage ParameterRangeMismatch(Int32 index) {
            return Message(ParameterRangeMismatchCode, null, null, null, null, Properties.Resources.ParameterRangeMismatch, OneBased(index));
        }

        /// <summary>
        /// Generates a message that parameter scale mismatch at <paramref name="index"/>.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage ParameterScaleMismatch(Int32 index) {
            return Message(ParameterScaleMismatchCode, null, null, null, null, Properties.Resources.ParameterScaleMismatch, OneBased(index));
        }

        /// <summary>
        /// Generates a message that the specified <paramref name="path"/> does not exist.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage PathNotFound1(String path) {
            // The path is stored on the message and also passed as the format argument.
            return Message(PathNotFoundCode1, path, null, null, null, Properties.Resources.PathNotFound, path);
        }

        /// <summary>
        /// Generates a message that the specified <paramref name="path"/> does not exist and <paramref name="ex"/>
        /// is thrown.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage PathNotFound2(String path, System.Exception ex) {
            // This is like PathNotFound1 but with its own code and an attached exception.
            return Message(PathNotFoundCode2, path, null, ex, null, Properties.Resources.PathNotFound, path);
        }

        internal static ModelMessage ReplaceDataColumnsSize(Int32 sourceSize, String sourceName, Int32 destinationSize, String destinationName) {
            // A null or empty data set name is replaced by the EmptyDataSet resource text so the
            // message never shows a blank name. The argument order is source size, source name,
            // destination size, destination name, and the resource placeholders must follow that
            // order.
            return Message(ReplaceDataColumnsSizeErrorCode, null, null, null, null, Properties.Resources.ReplaceDataColumnsSizeError, sourceSize, String.IsNullOrEmpty(sourceName) ? Properties.Resources.EmptyDataSet : sourceName, destinationSize, String.IsNullOrEmpty(destinationName) ? Properties.Resources.EmptyDataSet : destinationName);
        }

        internal static ModelMessage ReplaceDataColumnsName(String sourceName, String destinationName) {
            // A null or empty source or destination name is replaced by the EmptyDataSet resource
            // text, in the same way as in ReplaceDataColumnsSize.
            return Message(ReplaceDataColumnsNameErrorCode, null, null, null, null, Properties.Resources.ReplaceDataColumnsNameError, String.IsNullOrEmpty(sourceName) ? Properties.Resources.EmptyDataSet : sourceName, String.IsNullOrEmpty(destinationName) ? Properties.Resources.EmptyDataSet : destinationName);
        }

        /// <summary>
        /// Generates a message that sharing violation was occurred in <paramref name="path"/>
        /// while opening an acquisition.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage SharingViolation1(String path) {
            // SharingViolation2 uses the same resource, and only the code and the exception
            // differ.
            return Message(SharingViolationCode1, path, null, null, null, Properties.Resources.SharingViolation);
        }

        /// <summary>
        /// Generates a message that sharing violation was occurred in <paramref name="path"/> and 
        /// <paramref name="ex"/> is thrown while opening an acquisition.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage SharingViolation2(String path, System.Exception ex) {
            // The exception is attached, and the text is shared with SharingViolation1.
            return Message(SharingViolationCode2, path, null, ex, null, Properties.Resources.SharingViolation);
        }

        /// <summary>
        /// Generates a message that the sheet <paramref name="name"/> already exists.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage SheetAlreadyExists(String name) {
            return Message(SheetAlreadyExistsCode, null, null, null, null, Properties.Resources.SheetAlreadyExists, name);
        }

        /// <summary>
        /// Generates a message that the source of spillover does not match the acquisition.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage SourceCompensationMismatch() {
            return Message(SourceCompensationMismatchCode, null, null, null, null, Properties.Resources.SourceCompensationMismatch);
        }

        /// <summary>
        /// Generates a message that spillover in acquisition was invalid.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage SpilloverInvalid() {
            return Message(SpilloverInvalidCode, null, null, null, null, Properties.Resources.SpilloverInvalid);
        }

        /// <summary>
        /// Generates a message that spillover <paramref name="cell"/> in <paramref name="from"/> and <paramref name="to"/> was
        /// out of range.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage SpilloverOutOfRange(Int32 from, Int32 to, Double cell) {
            // The arguments are passed as cell, from, to, which is not the order of the method's
            // parameters. The SpilloverOutOfRange resource placeholders depend on this order: {0}
            // is the cell value and {1} and {2} are the indices.
            return Message(SpilloverOutOfRangeCode, null, null, null, null, Properties.Resources.SpilloverOutOfRange, cell, from, to);
        }

        /// <summary>
        /// Generates a message that the <see cref="AnnotationList.MaximumCount"/> has been exceeded.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage TooManyAnnotations() {
            // The limit comes from AnnotationList.MaximumCount at call time, so the message always
            // shows the current maximum.
            return Message(TooManyAnnotationsCode, null, null, null, null, Properties.Resources.TooManyAnnotations, AnnotationList.MaximumCount);
        }

        /// <summary>
        /// Generates a message that the maximum number of lines has been exceeded.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage TooManyLines() {
            // This message reuses AnnotationList.MaximumCount as its format argument, so the limit
            // it reports is the annotation limit.
            return Message(TooManyLinesCode, null, null, null, null, Properties.Resources.TooManyLinesCode, AnnotationList.MaximumCount);
        }

        /// <summary>
        /// Generates a message that the <see cref="RadarPlotAxisCollection.MaximumAxisCount"/> has been exceeded.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage TooManyAxes(){
            // The limit shown is RadarPlotAxisCollection.MaximumAxisCount.
            return Message(TooManyAxesCode,null,null,null,null,Properties.Resources.TooManyAxes,RadarPlotAxisCollection.MaximumAxisCount);
        }
        /// <summary>
        /// Generates a message that the <see cref="CorrelationSeriesCollection.MaximumSeriesCount"/>
        /// has been exceeded.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage TooManyCorrelationSeries() {
            // The limit shown is CorrelationSeriesCollection.MaximumSeriesCount.
            return Message(TooManyCorrelationSeriesCode, null, null, null, null, Properties.Resources.TooManyCorrelationSeries, CorrelationSeriesCollection.MaximumSeriesCount);
        }

        /// <summary>
        /// Generates a message that the number of events to load <paramref name="count"/> exceeded the limit
        /// <paramref name="limit"/>.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage TooManyEventsToLoad(Int64 count, Int64 limit) {
            // The count and the limit are Int64, so event totals above the Int32 range still
            // format correctly.
            return Message(TooManyEventsToLoadCode, null, null, null, null, Properties.Resources.TooManyEventsToLoad, count, limit);
        }

        /// <summary>
        /// Generates a message that the number of events to append <paramref name="count"/> exceeded the limit
        /// <paramref name="limit"/>.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage TooManyEventsToAppend(Int64 count, Int64 limit) {
            // The count and the limit are passed in that order, matching the placeholders of the
            // load variant.
            return Message(TooManyEventsToAppendCode, null, null, null, null, Properties.Resources.TooManyEventsToAppend, count, limit);
        }

        /// <summary>
        /// Generates a message that the <see cref="OverlayLayerCollection.MaximumLayerCount"/> has been exceeded.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage TooManyLayers() {
            // The limit shown is OverlayLayerCollection.MaximumLayerCount.
            return Message(TooManyLayersCode, null, null, null, null, Properties.Resources.TooManyLayers, OverlayLayerCollection.MaximumLayerCount);
        }

        /// <summary>
        /// Generates a message that the <see cref="OverlayMarkerCollection.MaximumCount"/> has been exceeded.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage TooManyMarkers() {
            // The limit shown is OverlayMarkerCollection.MaximumCount.
            return Message(TooManyMarkersCode, null, null, null, null, Properties.Resources.TooManyMarkers, OverlayMarkerCollection.MaximumCount);
        }

        /// <summary>
        /// Generates a message that the <see cref="GatePointList.MaximumCount"/> has been exceeded.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage TooManyPoints() {
            // The limit shown is GatePointList.MaximumCount.
            return Message(TooManyPointsCode, null, null, null, null, Properties.Resources.TooManyPoints, GatePointList.MaximumCount);
        }

        /// <summary>
        /// Generates a message that the <see cref="DataSegmentList.MaximumCount"/> has been exceeded.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage TooManySegments() {
            // The limit shown is DataSegmentList.MaximumCount.
            return Message(TooManySegmentsCode, null, null, null, null, Properties.Resources.TooManySegments, DataSegmentList.MaximumCount);
        }

        /// <summary>
        /// Generates a message that the <see cref="Sheet.MaximumSheetItemCount"/> has been exceeded.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage TooManySheetItemsOnSheet() {
            // The limit shown is Sheet.MaximumSheetItemCount.
            return Message(TooManySheetItemsOnSheetCode, null, null, null, null, Properties.Resources.TooManySheetItemsOnSheet, Sheet.MaximumSheetItemCount);
        }

        /// <summary>
        /// Generates a message that the <see cref="SheetList.MaximumSheetCount"/> has been exceeded.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage TooManySheets() {
            // The limit shown is SheetList.MaximumSheetCount.
            return Message(TooManySheetsCode, null, null, null, null, Properties.Resources.TooManySheets, SheetList.MaximumSheetCount);
        }

        /// <summary>
        /// Generates a message that there are too many terminal gates in gate <paramref name="name"/>.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage TooManyTerminalsInGate1(String name) {
            // TooManyTerminalsInGate2 has the same text; the code separates the two cases.
            return Message(TooManyTerminalsInGateCode1, null, null, null, null, Properties.Resources.TooManyTerminalsInGate, name);
        }

        /// <summary>
        /// Generates a message that there are too many terminal gates in gate <paramref name="name"/>.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage TooManyTerminalsInGate2(String name) {
            // This matches variant 1 except for its code.
            return Message(TooManyTerminalsInGateCode2, null, null, null, null, Properties.Resources.TooManyTerminalsInGate, name);
        }

        /// <summary>
        /// Generates a message that the <see cref="TreePlotSheetItem.MaximumTotalGates"/> has been exceeded.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage TooManyTreePlotGates() {
            // The limit shown is TreePlotSheetItem.MaximumTotalGates.
            return Message(TooManyTreePlotGatesCode, null, null, null, null, Properties.Resources.TooManyTreePlotGates, TreePlotSheetItem.MaximumTotalGates);
        }

        /// <summary>
        /// Generates a message that gate <paramref name="name"/> is using parameters that do not exist.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage UndefinedParametersInGate(String name) {
            return Message(UndefinedParametersInGateCode, null, null, null, null, Properties.Resources.UndefinedParametersInGate, name);
        }

        /// <summary>
        /// Generates a message that an unexpected error with code <paramref name="code"/> occurred while reading
        /// the fcs file <paramref name="path"/> and the <paramref name="exception"/> was thrown.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage UnexpectedLoadError(String path, Int32 code, System.Exception exception) {
            // The numeric code is formatted with the invariant culture and stored as InnerText, so
            // its digits do not change with the user's locale. The format itself receives no
            // arguments, so any code or path shown to the user comes from the message's
            // properties.
            return Message(UnexpectedLoadErrorCode, path, null, exception, code.ToString(CultureInfo.InvariantCulture), Properties.Resources.UnexpectedLoadError);
        }

        /// <summary>
        /// Generates a message that the return type was unexpected while evaluating a function.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage UnexpectedReturnType() {
            return Message(UnexpectedReturnTypeCode, null, null, null, null, Properties.Resources.UnexpectedReturnType);
        }

        /// <summary>
        /// Generates a message that an unexpected error with code <paramref name="code"/>.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage UnexpectedWindowsError(String path, Int32 code) {
            // The code is carried as invariant-culture text in InnerText, in the same way as in
            // UnexpectedLoadError.
            return Message(UnexpectedWindowsErrorCode, path, null, null, code.ToString(CultureInfo.InvariantCulture), Properties.Resources.UnexpectedWindowsError);
        }

        /// <summary>
        /// Generates a message that an unexpected error was occurred while dealing with zip.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage UnexpectedZipError1(String path, String inner) {
            // The zip error description is carried as InnerText. The four UnexpectedZipError
            // variants share the same text and differ only in their code and in the details they
            // carry.
            return Message(UnexpectedZipErrorCode1, path, null, null, inner, Properties.Resources.UnexpectedZipError);
        }

        /// <summary>
        /// Generates a message that an unexpected error was occurred while dealing with zip.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage UnexpectedZipError2(String path) {
            // This carries the path only.
            return Message(UnexpectedZipErrorCode2, path, null, null, null, Properties.Resources.UnexpectedZipError);
        }

        /// <summary>
        /// Generates a message that an unexpected error was occurred while dealing with zip.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage UnexpectedZipError3() {
            // This carries no details, and its code is the only thing that separates it from
            // UnexpectedZipError4.
            return Message(UnexpectedZipErrorCode3, null, null, null, null, Properties.Resources.UnexpectedZipError);
        }

        /// <summary>
        /// Generates a message that an unexpected error was occurred while dealing with zip.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage UnexpectedZipError4() {
            // This carries no details and is distinguished only by its code.
            return Message(UnexpectedZipErrorCode4, null, null, null, null, Properties.Resources.UnexpectedZipError);
        }

        /// <summary>
        /// Generates a message that an unknown error occurred while evaluating the formula.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage UnknownFormulaError() {
            return Message(UnknownFormulaErrorCode, null, null, null, null, Properties.Resources.UnknownFormulaError);
        }

        /// <summary>
        /// Generates a message that the specified <paramref name="path"/> is of an unrecognized type.
        /// </summary>
        /// <returns>An error.</returns>
        public static ModelMessage UnrecognizedFileType(String path) {      
            // This method is public, unlike most of the factory methods here, so it can be called
            // from outside the assembly.
            return Message(UnrecognizedFileTypeCode, path, null, null, null, Properties.Resources.UnrecognizedFileType);

        }

        /// <summary>
        /// Generates a message that there are mismatched quotes at position <paramref name="position"/>
        /// in the specified <paramref name="token"/>.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage UnterminatedQuote(Int32 position, String token) {
            // The position is passed before the token.
            return Message(UnterminatedQuoteCode, null, null, null, null, Properties.Resources.UnterminatedQuote, position, token);
        }

        /// <summary>
        /// Generates a message that the value supplied is empty.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage ValidationEmpty() {
            return Message(ValidationEmptyCode, null, null, null, null, Properties.Resources.ValidationEmpty);
        }

        /// <summary>
        /// Generates a message that the value supplied contains invalid characters.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage ValidationInvalidCharacters() {
            return Message(ValidationInvalidCharactersCode, null, null, null, null, Properties.Resources.ValidationInvalidCharacters);
        }

        /// <summary>
        /// Generates a message that the value supplied has a leading space.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage ValidationLeadingSpace() {
            return Message(ValidationLeadingSpaceCode, null, null, null, null, Properties.Resources.ValidationLeadingSpace);
        }

        /// <summary>
        /// Generates a message that the value supplied has a trailing space.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage ValidationTrailingSpace() {
            return Message(ValidationTrailingSpaceCode, null, null, null, null, Properties.Resources.ValidationTrailingSpace);
        }

        /// <summary>
        /// Generates a message that the value supplied already exists in the relevant list/collection.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage ValidationValueAlreadyExists() {
            return Message(ValidationValueAlreadyExistsCode, null, null, null, null, Properties.Resources.ValidationValueAlreadyExists);
        }

        /// <summary>
        /// Generates a message that the <paramref name="path"/> was created with an alpha version (reported by <paramref name="version"/>).
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage VersionAlpha(String path, String version) {
            // The path is stored on the message and only the version is passed to the format, so
            // the resource text places just the version.
            return Message(VersionAlphaCode, path, null, null, null, Properties.Resources.VersionAlpha, version);
        }

        /// <summary>
        /// Generates a message that the <paramref name="path"/> was created with a beta version (reported by <paramref name="version"/>).
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage VersionBeta(String path, String version) {
            return Message(VersionBetaCode, path, null, null, null, Properties.Resources.VersionBeta, version);
        }

        /// <summary>
        /// Generates a message that the <paramref name="path"/> was created with an development version (reported by <paramref name="version"/>).
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage VersionDevelopment(String path, String version) {
            return Message(VersionDevelopmentCode, path, null, null, null, Properties.Resources.VersionDevelopment, version);
        }

        /// <summary>
        /// Generates a message that the <paramref name="path"/> was created with an unknown future version.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage VersionFuture(String path) {
            // String.Empty is passed as a single format argument. This satisfies a resource that
            // contains one placeholder even though this message has no version text to report.
            return Message(VersionFutureCode, path, null, null, null, Properties.Resources.VersionFuture, String.Empty);
        }

        /// <summary>
        /// Generates a message that the <paramref name="path"/> was created with a different version to the current application.
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage VersionMismatch(String path) {
            // As with VersionFuture, an empty string fills the single format argument.
            return Message(VersionMismatchCode, path, null, null, null, Properties.Resources.VersionMismatch, String.Empty);
        }

        /// <summary>
        /// Generates a message that the <paramref name="path"/> was created with a prototype version (reported by <paramref name="version"/>).
        /// </summary>
        /// <returns>An error.</returns>
        internal static ModelMessage VersionPrototype(String path, String version) {
            return Message(VersionPrototypeCode, path, null, null, null, Properties.Resources.VersionPrototype, version);
        }

        /// <summary>
        /// Generates a message that the event file could not be split based on the set of conditions specified
        /// by the user because there were too many segments.
        /// </summary>
        internal static ModelMessage UnableToCreateSegmentGates() {
            return Message(UnableToCreateSegmentGatesCode, null, null, null, null, Properties.Resources.UnableToCreateSegmentGates);
        }

        internal static ModelMessage UnableToSaveCompensation(string path, System.Exception exception)
        {
            // The path and the exception are attached, and the text itself takes no arguments.
            return Message(UnableToSaveCompensationCode, path, null, exception, null, Properties.Resources.UnableToSaveCompensation);
        }

        /// <summary>
        /// Generates a message that the param_count exceeded the limitation, we can't find the right param
        /// </summary>
        /// <returns>A warning.</returns>
        public static ModelMessage UnableToLoadParamDueToCountLimitation(String paramName) {
            // This is the only factory method that produces a warning rather than an error; it
            // routes through WarnningMessage.
            return WarnningMessage(ParameterCountLimitationCode, null, null, null, null, Properties.Resources.UnableToLoadParamDueToCountLimitation, paramName);
        }
        /// <summary>
        /// Generate a message that the column exists in new add dataset
        /// </summary>
        /// <returns>An error</returns>
        public static ModelMessage ColumnAlreadyExistsInDataSet(String name)
        {
            // This reuses ColumnAlreadyExistsCode with different resource text, so the code alone
            // cannot tell this message apart from ColumnAlreadyExists.
            return Message(ColumnAlreadyExistsCode, null, null, null, null, Properties.Resources.ColumnAlreadyExistsInAppliedDataSets, name);
        }

        /// <summary>
        /// Column maybe null or empty
        /// </summary>
        /// <returns>An error</returns>
        public static ModelMessage ColumnInvalidInAppliedDataSets() {
            // This carries only its code and fixed text.
            return Message(ColumnInvalidCode, null, null, null, null, Properties.Resources.ColumnInvalidInAppliedDataSets);
        }

        /// <summary>
        /// Cannot find protocol
        /// </summary>
        /// <returns>An error</returns>
        internal static ModelMessage CannotFindProtocol()
        {
            // This carries only its code and fixed text.
            return Message(CannotFindProtocolCode, null, null, null, null, Properties.Resources.CannotFindProtocolError);
        }

        /// <summary>
        /// Cannot find cyto string
        /// </summary>
        /// <returns>An error</returns>
        internal static ModelMessage CannotFindCytoString()
        {
            // This carries only its code and fixed text.
            return Message(CannotFindCytoStringCode, null, null, null, null, Properties.Resources.CannotFindCytoStringError);
        }

        /// <summary>
        /// Plugin exception message
        /// </summary>
        /// <returns>An error</returns>
        public static ModelMessage PluginErrorMessage(String errorMessage)
        {
            // The caller's text is passed as a format argument rather than used as the format
            // string, so any braces inside it are not parsed as placeholders.
            return Message(PluginErrorCode, null, null, null, null, Properties.Resources.PluginErrorMessage, errorMessage);
        }

        /// <summary>
        /// Common usage exception message
        /// </summary>
        /// <returns>An error</returns>
        public static ModelMessage CommonStringErrorMessage(String errorMessage)
        {
            // The code is CommonStringErrorCode, but the format text is the PluginErrorMessage
            // resource, the same one PluginErrorMessage uses.
            return Message(CommonStringErrorCode, null, null, null, null, Properties.Resources.PluginErrorMessage, errorMessage);
        }

        #endregion
        #region InternalMethods
        /// <summary>
        /// Returns an exception.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <param name="path">The path.</param>
        /// <param name="entry">The entry, if any.</param>
        /// <param name="exception">The exception, if any.</param>
        /// <param name="inner">A string description of the exception, if any.</param>
        /// <param name="format">A compound format string describing the error, see <see cref="System.String.Format(String, Object[])"/>.</param>
        /// <param name="args">An array of format arguments, see <see cref="System.String.Format(String, Object[])"/>.</param>
        /// <returns>The exception.</returns>
        private static ModelMessage Message(Int32 code, String path, String entry, System.Exception exception, String inner, String format, params Object[] args) {
            // The format string and arguments go to the ModelMessage constructor unchanged; this
            // method does not call String.Format itself. Each optional detail below is assigned
            // only when it carries a value. A null or empty path, entry or inner text leaves that
            // property at whatever the constructor set, rather than overwriting it with an empty
            // string.
            ModelMessage message = new ModelMessage(code, format, args);
            if (!String.IsNullOrEmpty(path)) {
                message.Path = path;
            }
            if (!String.IsNullOrEmpty(entry)) {
                message.Entry = entry;
            }
            // The exception is checked against null only, because there is no empty state for an
            // exception to test.
            if (exception != null) {
                message.InnerException = exception;
            }
            // Inner text is stored separately from InnerException, so a caller can attach a
            // textual cause such as a numeric code or a zip error description without an exception
            // object.
            if (!String.IsNullOrEmpty(inner)) {
                message.InnerText = inner;
            }
            return message;
        }

        /// <summary>
        /// Returns a warnning.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <param name="path">The path.</param>
        /// <param name="entry">The entry, if any.</param>
        /// <param name="exception">The exception, if any.</param>
        /// <param name="inner">A string description of the exception, if any.</param>
        /// <param name="format">A compound format string describing the error, see <see cref="System.String.Format(String, Object[])"/>.</param>
        /// <param name="args">An array of format arguments, see <see cref="System.String.Format(String, Object[])"/>.</param>
        /// <returns>The warning.</returns>
        private static ModelMessage WarnningMessage(Int32 code, String path, String entry, System.Exception exception, String inner, String format, params Object[] args) {
            // Differs from Message only in passing KaluzaMessageType.Warning to the constructor.
            // The optional path, entry, exception and inner text are copied under the same rules,
            // so the two methods should be kept in step when either one changes.
            ModelMessage message = new ModelMessage(KaluzaMessageType.Warning, code, format, args);
            if (!String.IsNullOrEmpty(path)) {
                message.Path = path;
            }
            if (!String.IsNullOrEmpty(entry)) {
                message.Entry = entry;
            }
            if (exception != null) {
                message.InnerException = exception;
            }
            if (!String.IsNullOrEmpty(inner)) {
                message.InnerText = inner;
            }
            return message;
        }

        /// <summary>
        /// Gets the one based value of the parameter.
        /// </summary>
        /// <param name="index">The parameter index.</param>
        /// <returns>The one based value.</returns>
        private static Int32 OneBased(Int32 index) {
            // Maps a zero-based index to the one-based position shown to the user, so index 0
            // reads as 1 and index 4 as 5. Int32.MaxValue is returned as 0 instead of being
            // incremented, because adding one to it would overflow and wrap to Int32.MinValue. Any
            // index below MaxValue, including negative ones, is simply incremented, so -1 becomes
            // 0.
            return ((index >= Int32.MaxValue) ? 0 : (index + 1));
        }
        #endregion
    }
}
