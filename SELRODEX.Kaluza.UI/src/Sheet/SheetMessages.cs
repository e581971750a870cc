/*
 * Builds the user-facing error and notification messages for sheet operations. Each message pairs
 * a numeric code, offset from a shared base, with localized resource text. Most members are static
 * properties or factories that construct a new KaluzaMessage on every call, while the DravoTia and
 * Win32 factories return a SheetMessage through SheetMessage.CreateMessage. The notifications that
 * report counts first gather per-item-type counts into a dictionary. When one type is positive
 * they pick a single-type template (singular or plural), and otherwise they render every positive
 * count through ConvertToTextList or ConvertToBulletedList.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Properties;
using CoreResources = SELRODEX.Kaluza.Core.Properties.Resources;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// This file contains the definitions of all messages used by Sheet, 
    ///   including error codes and message text.
    /// </summary>     
    public sealed class SheetMessages
    {
        #region Sheet Error Codes

        #region Messages

        /// <summary>
        /// Every code in this class is an offset from 19000, so SheetCopyClipboardError is 19001
        /// and PasteAnalysisItemInAcquisitionNotificationCode is 19030; a new code needs an offset
        /// not already taken below.
        /// </summary>
        private const Int32 MessageBase = 19000;

        private const Int32 SheetCopyClipboardError = MessageBase + 1;
        private const Int32 SheetPasteClipboardError = MessageBase + 2;
        private const Int32 SheetReportOnlyError = MessageBase + 3;
        private const Int32 SheetPlotSheetOnlyError = MessageBase + 4;
        private const Int32 SheetExportStatsError = MessageBase + 5;
        private const Int32 SheetSaveAsImageError = MessageBase + 6;
        private const Int32 SheetLoadImageError = MessageBase + 7;
        private const Int32 SheetGateTransformConflictError = MessageBase + 8;
        private const Int32 SheetPrintError = MessageBase + 9;
        private const Int32 SheetPlotElementTrackingError = MessageBase + 10;
        private const Int32 SheetPrinterDriverError = MessageBase + 11;
        /// <summary>
        /// Codes named ...Notification are paired with KaluzaMessageType.Notification in their
        /// factories below, while the ...Error codes are paired with KaluzaMessageType.Error where
        /// a type is given.
        /// </summary>
        private const Int32 SheetReportItemOnPlotSheetNotification = MessageBase + 12;
        private const Int32 SheetNotLinkableItemNotification = MessageBase + 13;
        private const Int32 SheetLinkSourceMissingNotification = MessageBase + 14;
        private const Int32 SheetRadarGateAnimationError = MessageBase + 15;
        private const Int32 AddAllPlotsTooManyTransformsError = MessageBase + 16;
        private const Int32 AddAllPlotsNoPlotsError = MessageBase + 17;
        private const Int32 SheetInputGateDataSetConflictError = MessageBase + 18;

        /// <summary>
        /// Unlike the other codes this one is internal, so code elsewhere in the assembly can refer
        /// to the value 19019 directly.
        /// </summary>
        internal const Int32 CancelPrintingError = MessageBase + 19;

        #endregion Messages

        #region DravoTia Messages

        /// <summary>
        /// A single code (19020) covers every DravoTia library error; the specific library number
        /// travels separately as text in DravotiaErrorMessage.
        /// </summary>
        private const Int32 DravotiaErrorCode = MessageBase + 20;

        #endregion DravoTia Messages

        #region Win32 Messages

        /// <summary>
        /// Codes 19021 to 19027 give each Windows error handled in Win32Message its own code, with
        /// 19027 as the fallback for any other number.
        /// </summary>
        private const Int32 SharingViolationErrorCode = MessageBase + 21;
        private const Int32 PathNotFoundErrorCode = MessageBase + 22;
        private const Int32 FileNotFoundErrorCode = MessageBase + 23;
        private const Int32 DiskIsFullErrorCode = MessageBase + 24;
        private const Int32 InvalidNameErrorCode = MessageBase + 25;
        private const Int32 AccessIsDeniedErrorCode = MessageBase + 26;
        private const Int32 UnexpectedWindowsErrorCode = MessageBase + 27;

        #endregion Win32 Messages

        #region CompensationMessages

        /// <summary>
        /// Codes 19028 and 19029 are the codes of the two compensation protocol factories at the
        /// end of the class.
        /// </summary>
        private const Int32 CompensationProtocolDetectorTooLongErrorCode = MessageBase + 28;
        private const Int32 CompensationProtocolCouldNotCreateSheetErrorCode = MessageBase + 29;

        #endregion CompensationMessages

        #region Paste Analysis Messages

        private const Int32 PasteAnalysisItemInAcquisitionNotificationCode = MessageBase + 30;

        #endregion Paste Analysis Messages

        #endregion

        #region Constructors
        /// <summary>
        /// The private constructor and sealed class mean SheetMessages is never instantiated; every
        /// member is static.
        /// </summary>
        private SheetMessages()
        {
        }
        #endregion

        #region Sheet Messages

        public static KaluzaMessage CopyClipboardError
        {
            // Each read of the property constructs a new message object, so callers never share an
            // instance.
            get { return new KaluzaMessage(KaluzaMessageType.Error, SheetCopyClipboardError, Resources.Sheet_CopyClipboardError); }
        }

        public static KaluzaMessage PasteClipboardError
        {
            get { return new KaluzaMessage(KaluzaMessageType.Error, SheetPasteClipboardError, Resources.Sheet_PasteClipboardError); }
        }

        public static KaluzaMessage ReportOnlyError
        {
            get { return new KaluzaMessage(KaluzaMessageType.Error, SheetReportOnlyError, Resources.Sheet_OnlySupportOnReportsError); }
        }

        public static KaluzaMessage PlotSheetOnlyError
        {
            get { return new KaluzaMessage(KaluzaMessageType.Error, SheetPlotSheetOnlyError, Resources.Sheet_OnlySupportOnPlotSheetError); }
        }

        /// <summary>
        /// innerMessage must not be null because Trim is called on it; trimming drops surrounding
        /// whitespace so the inner text sits cleanly inside the template, which takes the inner
        /// text as argument 0 and the path as argument 1.
        /// </summary>
        public static KaluzaMessage ExportStatsError(string innerMessage, string path)
        {
            var messageTemplate = Resources.Sheet_ExportStatsErrorPath;
            var message = string.Format(CultureInfo.CurrentCulture, messageTemplate, innerMessage.Trim(), path);

            return new KaluzaMessage(KaluzaMessageType.Error, SheetExportStatsError, message);
        }

        /// <summary>
        /// Shares SheetExportStatsError with the path overload but uses a template that takes only
        /// the trimmed inner message.
        /// </summary>
        public static KaluzaMessage ExportStatsError(string innerMessage)
        {
            var messageTemplate = Resources.Sheet_ExportStatsError;
            var message = string.Format(CultureInfo.CurrentCulture, messageTemplate, innerMessage.Trim());

            return new KaluzaMessage(KaluzaMessageType.Error, SheetExportStatsError, message);
        }

        public static KaluzaMessage SaveAsImageError
        {
            get { return new KaluzaMessage(KaluzaMessageType.Error, SheetSaveAsImageError, Resources.Sheet_SaveAsImageError); }
        }

        public static KaluzaMessage PrintError
        {
            get { return new KaluzaMessage(KaluzaMessageType.Error, SheetPrintError, Resources.Sheet_PrintError); }
        }

        public static KaluzaMessage LoadImageError(string innerMessage)
        {
            var messageTemplate = Resources.Sheet_LoadImageError;
            // Unlike ExportStatsError, innerMessage is not trimmed here, so any trailing
            // whitespace or newline from the source text stays in the message.
            var message = string.Format(CultureInfo.CurrentCulture, messageTemplate, innerMessage);

            return new KaluzaMessage(KaluzaMessageType.Error, SheetLoadImageError, message);
        }

        public static KaluzaMessage GateTransformConflictError(string gateName)
        {
            // The template and gate name go to the KaluzaMessage constructor as separate arguments
            // instead of being formatted here first.
            return new KaluzaMessage(KaluzaMessageType.Error, SheetGateTransformConflictError, Resources.Sheet_Error_GateTransformConflict, gateName);
        }

        public static KaluzaMessage PlotElementTrackingError(string innerMessage)
        {
            return new KaluzaMessage(KaluzaMessageType.Error, SheetPlotElementTrackingError, Resources.Sheet_Error_PlotElementTrackingError, innerMessage);
        }

        /// <summary>
        /// The printer name is formatted into the template with the current culture before the
        /// message is built.
        /// </summary>
        public static KaluzaMessage PrinterDriverError(string printerName)
        {
            var messageTemplate = Resources.Sheet_PrinterDriverError;
            var message = string.Format(CultureInfo.CurrentCulture, messageTemplate, printerName);

            return new KaluzaMessage(KaluzaMessageType.Error, SheetPrinterDriverError, message);
        }

        /// <summary>
        /// Chooses the text by which count is zero. For example, dateTimeItemCount 0 and
        /// pageNumberItemCount 3 takes the first branch with the multiple-instances template, while
        /// 2 and 1 takes the last branch and lists both types. When both counts are 0 the first
        /// branch still runs, and because 0 is not greater than 1 it uses the single-instance
        /// template with a page-number count of 0.
        /// </summary>
        public static KaluzaMessage PasteReportItemOnPlotSheetNotification(int dateTimeItemCount, int pageNumberItemCount)
        {
            string messageText;

            if (0 == dateTimeItemCount)
            {
                // Only a count above 1 selects the multiple-instances template, so a count of
                // exactly 1 reads as a single instance.
                var messageTemplate = pageNumberItemCount > 1
                    ? Resources.Sheet_SingleTypeMultipleInstancesReportItemsNotCopiedFormat
                    : Resources.Sheet_SingleTypeSingleInstanceReportItemsNotCopiedFormat;
                // Both templates receive the plural type description as argument 0 and the counted
                // description as argument 1; each template decides which of them it shows.
                messageText = string.Format(
                    CultureInfo.CurrentCulture,
                    messageTemplate,
                    SheetItemType.PageNumber.PluralDescription(),
                    SheetItemType.PageNumber.CountedDescription(pageNumberItemCount));
            }
            else if (0 == pageNumberItemCount)
            {
                var messageTemplate = dateTimeItemCount > 1
                    ? Resources.Sheet_SingleTypeMultipleInstancesReportItemsNotCopiedFormat
                    : Resources.Sheet_SingleTypeSingleInstanceReportItemsNotCopiedFormat;
                messageText = string.Format(
                    CultureInfo.CurrentCulture,
                    messageTemplate,
                    SheetItemType.DateTime.PluralDescription(),
                    SheetItemType.DateTime.CountedDescription(dateTimeItemCount));
            }
            else
            {
                // Both counts are nonzero on this path, so the dictionary holds the two types that
                // ConvertToTextList joins into one phrase.
                var counts = new Dictionary<SheetItemType, int>
                {
                    { SheetItemType.DateTime, dateTimeItemCount },
                    { SheetItemType.PageNumber, pageNumberItemCount }
                };

                messageText = string.Format(
                    CultureInfo.CurrentCulture,
                    Resources.Sheet_MultipleTypeReportItemsNotCopiedFormat,
                    SheetMessages.ConvertToTextList(counts));

            }

            // messageText is already a string, so ToString returns the same text.
            return new KaluzaMessage(KaluzaMessageType.Notification, SheetReportItemOnPlotSheetNotification, messageText.ToString());
        }

        /// <summary>
        /// Uses one template when exactly one type has a positive count and a bulleted list
        /// otherwise. If no count is positive the list branch runs, and the list part of the text
        /// is just a line break.
        /// </summary>
        public static KaluzaMessage PasteAnalysisItemInAcquisitionNotification(Dictionary<SheetItemType, int> restrictedCounts)
        {
            string messageText;

            // Counts only positive values, so zero entries in the dictionary do not push the
            // message into the multi-type branch.
            if (restrictedCounts.Values.Count(V => V > 0) == 1)
            {
                // Single cannot throw here because the check above guarantees exactly one positive
                // entry; the lookup by key yields the same value as KVP.Value.
                var itemType = restrictedCounts.Single(KVP => restrictedCounts[KVP.Key] > 0).Key;

                // For example, a count of 4 selects the multiple-instances template, while a count
                // of 1 selects the single-instance one.
                var messageTemplate = restrictedCounts[itemType] > 1
                    ? Resources.Sheet_SingleTypeMultipleInstancesAnalysisItemsNotCopiedFormat
                    : Resources.Sheet_SingleTypeSingleInstanceAnalysisItemsNotCopiedFormat;
                messageText = string.Format(
                    CultureInfo.CurrentCulture,
                    messageTemplate,
                    itemType.PluralDescription(),
                    itemType.CountedDescription(restrictedCounts[itemType]));
            }
            else
            {
                // The bulleted text starts with its own line break, so the template's argument 0
                // begins on a new line.
                messageText = string.Format(
                   CultureInfo.CurrentCulture,
                   Resources.Sheet_MultipleTypeAnalysisItemsNotCopiedFormat,
                   SheetMessages.ConvertToBulletedList(restrictedCounts));
            }

            return new KaluzaMessage(KaluzaMessageType.Notification, PasteAnalysisItemInAcquisitionNotificationCode, messageText.ToString());
        }


        /// <summary>
        /// Joins the positive counts into one phrase, taken in the dictionary's enumeration order.
        /// NotLinkableItemNotification and LinkSourceMissingNotification call it only after finding
        /// more than one positive count. At least one positive count is required, because
        /// nonZeroCounts[0] throws ArgumentOutOfRangeException on an empty list.
        /// </summary>
        private static string ConvertToTextList(Dictionary<SheetItemType, int> countedItems)
        {
            List<KeyValuePair<SheetItemType, int>> nonZeroCounts = countedItems.Where(kvp => kvp.Value > 0).ToList();

            StringBuilder complete = new StringBuilder();

            // The first item is appended bare so that no separator comes before it.
            complete.Append(nonZeroCounts[0].Key.CountedDescription(nonZeroCounts[0].Value));

            // Covers only the middle items (index 1 through Count - 2), since the first and last
            // are written outside the loop. With three positive types A, B and C, the loop appends
            // only B, through the ordinary separator format.
            for (int index = 1; index < nonZeroCounts.Count - 1; index++)
            {
                KeyValuePair<SheetItemType, int> current = nonZeroCounts[index];

                // The separator format receives the culture's list separator as argument 0 and the
                // item text as argument 1, so the punctuation follows the user's regional
                // settings.
                complete.AppendFormat(
                    Resources.Sheet_TextListSeparatorFormat,
                    CultureInfo.CurrentCulture.TextInfo.ListSeparator,
                    current.Key.CountedDescription(current.Value));
            }

            // The last item always goes through the final-separator format, which lets the
            // resource give the closing item its own joining word or punctuation, apart from the
            // middle items.
            complete.AppendFormat(
                Resources.Sheet_TextListFinalSeparatorFormat,
                CultureInfo.CurrentCulture.TextInfo.ListSeparator,
                nonZeroCounts[nonZeroCounts.Count - 1].Key.CountedDescription(nonZeroCounts[nonZeroCounts.Count - 1].Value));

            return complete.ToString();
        }

        /// <summary>
        /// Writes one line per positive count, as "bullet description", after a leading line break;
        /// entries with zero or negative counts are skipped, and the order is the dictionary's
        /// enumeration order.
        /// </summary>
        private static string ConvertToBulletedList(Dictionary<SheetItemType, int> countedItems)
        {
            List<KeyValuePair<SheetItemType, int>> nonZeroCounts = countedItems.Where(kvp => kvp.Value > 0).ToList();

            StringBuilder complete = new StringBuilder();

            // The leading line break separates the list from the template text that comes before
            // it.
            complete.AppendLine();

            for (int index = 0; index < nonZeroCounts.Count; index++)
            {
                KeyValuePair<SheetItemType, int> current = nonZeroCounts[index];

                complete.AppendLine(string.Format(
                    CultureInfo.CurrentCulture,
                        "{0} {1}",
                        Resources.Common_Bullet,
                        current.Key.CountedDescription(current.Value)));
            }

            return complete.ToString();
        }

        /// <summary>
        /// Maps each count to its item type and reports the items that cannot be linked. At least
        /// one count must be positive, because with none positive the First call below throws
        /// InvalidOperationException. For example, imageItemCount 3 with every other count 0 uses
        /// the multiple-instances template with the image plural description and its counted
        /// description for 3.
        /// </summary>
        public static KaluzaMessage NotLinkableItemNotification(
            int dateTimeItemCount,
            int imageItemCount,
            int informationItemCount,
            int informationExItemCount,
            int pageNumberItemCount,
            int statisticsItemCount,
            int textSheetItemCount,
            int cellCyclePlotSheetItemCount)
        {
            Dictionary<SheetItemType, int> countedItems = new Dictionary<SheetItemType, int>
            {
                { SheetItemType.DateTime, dateTimeItemCount },
                { SheetItemType.Image, imageItemCount },
                { SheetItemType.Information, informationItemCount },
                { SheetItemType.InformationEx, informationExItemCount },
                { SheetItemType.PageNumber, pageNumberItemCount },
                { SheetItemType.Statistics, statisticsItemCount },
                { SheetItemType.Text, textSheetItemCount },
                { SheetItemType.CellCycle, cellCyclePlotSheetItemCount }
            };

            string messageText;

            // More than one positive type goes to the comma-style text list; the else branch
            // handles exactly one positive type.
            if (countedItems.Count(kvp => kvp.Value > 0) > 1)
            {
                messageText = string.Format(
                    CultureInfo.CurrentCulture,
                    Resources.Sheet_MultipleTypesNotLinkableFormat,
                   SheetMessages.ConvertToTextList(countedItems));
            }
            else
            {
                // Picks the single positive entry; the check above ensures there is at most one.
                var nonZeroCount = countedItems.First(kvp => kvp.Value > 0);

                // Only a count above 1 uses the multiple-instances template; exactly 1 takes the
                // single-instance branch.
                if (nonZeroCount.Value > 1)
                {
                    messageText = string.Format(
                        CultureInfo.CurrentCulture,
                        Resources.Sheet_SingleTypeMultipleInstancesNotLinkableFormat,
                        nonZeroCount.Key.PluralDescription(),
                        nonZeroCount.Key.CountedDescription(nonZeroCount.Value));
                }
                else
                {
                    messageText = string.Format(
                        CultureInfo.CurrentCulture,
                        Resources.Sheet_SingleTypeSingleInstanceNotLinkableFormat,
                        nonZeroCount.Key.PluralDescription(),
                        nonZeroCount.Key.CountedDescription(nonZeroCount.Value));
                }
            }

            return new KaluzaMessage(KaluzaMessageType.Notification, SheetNotLinkableItemNotification, messageText);
        }

        /// <summary>
        /// Reports plots whose link source is missing, using the same dictionary-and-branch pattern
        /// as NotLinkableItemNotification and the same need for at least one positive count.
        /// </summary>
        public static KaluzaMessage LinkSourceMissingNotification(
            int comparisonPlotCount,
            int contourPlotCount,
            int densityPlotCount,
            int histogramCount,
            int overlayCount,
            int radarPlotCount,
            int scatterPlotCount,
            int treePlotCount)
        {
            // overlayCount feeds both OverlayHistogram and OverlayDot. A positive overlayCount
            // alone therefore makes two positive entries and takes the multiple-types branch. For
            // example, overlayCount 1 with every other count 0 lists both overlay types, each
            // counted once.
            Dictionary<SheetItemType, int> countedItems = new Dictionary<SheetItemType, int>
            {
                { SheetItemType.Comparison, comparisonPlotCount },
                { SheetItemType.Contour, contourPlotCount },
                { SheetItemType.Density, densityPlotCount },
                { SheetItemType.Histogram, histogramCount },
                { SheetItemType.OverlayHistogram, overlayCount },
                { SheetItemType.OverlayDot, overlayCount },
                { SheetItemType.Radar, radarPlotCount },
                { SheetItemType.Dot, scatterPlotCount },
                { SheetItemType.Tree, treePlotCount }
            };

            string messageText;

            if (countedItems.Count(kvp => kvp.Value > 0) > 1)
            {
                messageText = string.Format(
                    CultureInfo.CurrentCulture,
                    Resources.Sheet_MultipleTypesMissingLinkSourceFormat,
                   SheetMessages.ConvertToTextList(countedItems));
            }
            else
            {
                // First is reached only when at most one entry is positive, and it throws
                // InvalidOperationException if none is.
                var nonZeroCount = countedItems.First(kvp => kvp.Value > 0);

                if (nonZeroCount.Value > 1)
                {
                    // Unlike the not-linkable templates, these receive only the counted
                    // description, with no plural description argument.
                    messageText = string.Format(
                        CultureInfo.CurrentCulture,
                        Resources.Sheet_SingleTypeMultipleInstancesMissingLinkSourceFormat,
                        nonZeroCount.Key.CountedDescription(nonZeroCount.Value));
                }
                else
                {
                    messageText = string.Format(
                        CultureInfo.CurrentCulture,
                        Resources.Sheet_SingleTypeSingleInstanceMissingLinkSourceFormat,
                        nonZeroCount.Key.CountedDescription(nonZeroCount.Value));
                }
            }

            return new KaluzaMessage(KaluzaMessageType.Notification, SheetLinkSourceMissingNotification, messageText);
        }

        public static KaluzaMessage RadarGateAnimationError
        {
            get { return new KaluzaMessage(KaluzaMessageType.Error, SheetRadarGateAnimationError, Resources.Sheet_RadarGateAnimationError); }
        }

        internal static KaluzaMessage AddAllPlotsTooManyTransformsErrorMessage(int count)
        {
            // This constructor overload takes no message type, unlike most factories here; the
            // count is passed as a format argument for the template.
            return new KaluzaMessage(AddAllPlotsTooManyTransformsError, Resources.Common_AddAllPlotsTooManyTransformsError, count);
        }

        internal static KaluzaMessage AddAllPlotsNoPlotsErrorMessage()
        {
            // Builds the message from the code and template alone, with no format arguments.
            return new KaluzaMessage(AddAllPlotsNoPlotsError, Resources.Common_AddAllPlotsNoPlotsError);
        }

        internal static KaluzaMessage InputGateDataSetConflictError(string gateName)
        {
            // The gate name is passed alongside the template in the same way as in
            // GateTransformConflictError, but with its own code.
            return new KaluzaMessage(KaluzaMessageType.Error, SheetInputGateDataSetConflictError, Resources.Sheet_Error_InputGateDataSetConflict, gateName);
        }

        internal static KaluzaMessage CancelPrinting()
        {
            // Uses the internal CancelPrintingError code, so other code in the assembly can
            // recognise this message by its number.
            return new KaluzaMessage(KaluzaMessageType.Error, CancelPrintingError, Resources.Sheet_CancelPrinting);
        }

        #endregion Sheet Messages

        #region DravoTia Messages

        /// <summary>
        /// Maps a DravoTia library error number to its symbolic name for the message; numbers not in
        /// the table leave cause as null, and only the raw number is shown.
        /// </summary>
        public static SheetMessage DravotiaErrorMessage(int dravotiaErrorCode)
        {
            // Holds the symbolic name for the library number, or null when the number is not
            // listed.
            string cause;

            // The cases are grouped by numeric range; any number not listed, including gaps
            // between listed ones, falls to the default case.
            switch (dravotiaErrorCode)
            {
                case 4097://ERR_DEFAULT_VISITHANDLER_CALLED
                    cause = "ERR_DEFAULT_VISITHANDLER_CALLED";
                    break;
                case 4098://ERR_OUT_OF_MEMORY
                    cause = "ERR_OUT_OF_MEMORY";
                    break;
                case 4099://ERR_CANNOT_CONVERT_TO_UTF8
                    cause = "ERR_CANNOT_CONVERT_TO_UTF8";
                    break;
                case 4100://ERR_BUFFER_OVERFLOW
                    cause = "ERR_BUFFER_OVERFLOW";
                    break;
                case 4101://ERR_GENERIC_ERROR
                    cause = "ERR_GENERIC_ERROR";
                    break;
                case 4102://ERR_UNKNOWN_CONTENT_TYPE
                    cause = "ERR_UNKNOWN_CONTENT_TYPE";
                    break;
                case 4103://ERR_INTERNAL_OVERFLOW
                    cause = "ERR_INTERNAL_OVERFLOW";
                    break;
                case 4104://ERR_HANDLER
                    cause = "ERR_HANDLER";
                    break;
                case 4105://ERR_WRONG_LICENSE
                    cause = "ERR_WRONG_LICENSE";
                    break;

                case 4355:
                    cause = "ERR_FILE_CANNOT_READ";
                    break;
                case 4356:
                    cause = "ERR_FILE_CANNOT_WRITE";
                    break;
                case 4357:
                    cause = "ERR_FILE_CORRUPT_READ";
                    break;

                case 4609:
                    cause = "ERR_INIT_TOO_MANY_PARTS";
                    break;
                case 4610:
                    cause = "ERR_INIT_TOO_MANY_RELATIONSHIPS";
                    break;
                case 4611:
                    cause = "ERR_INIT_FIXEDDOCUMENTSEQUENCE_NOT_FOUND";
                    break;
                case 4612:
                    cause = "ERR_INIT_DOCUMENTPART_NOT_FOUND";
                    break;
                case 4613:
                    cause = "ERR_INIT_UNKNOWN_RELATIONSHIP";
                    break;
                case 4614:
                    cause = "ERR_INIT_UNKNOWN_PART";
                    break;
                case 4615:
                    cause = "ERR_INIT_CANNOT_FIND_SOURCE_OF_RELATIONSHIP";
                    break;
                case 4616:
                    cause = "ERR_INIT_CANNOT_FIND_FILE";
                    break;
                case 4617:
                    cause = "ERR_INIT_PARSE_ERROR";
                    break;
                case 4624:
                    cause = "ERR_INIT_CANNOT_CREATE_RELATIONSHIP_NAME";
                    break;

                case 4865:
                    cause = "ERR_ZIP_CANNOT_READ";
                    break;
                case 4866:
                    cause = "ERR_ZIP_CORRUPT_READ";
                    break;
                case 4867:
                    cause = "ERR_ZIP_CANNOT_FIND_FILE";
                    break;
                case 4868:
                    cause = "ERR_ZIP_CANNOT_WRITE";
                    break;

                case 5121:
                    cause = "ERR_ACCESS_PART_ID_OUT_OF_RANGE";
                    break;
                case 5122:
                    cause = "ERR_ACCESS_PART_NOT_FOUND";
                    break;
                case 5123:
                    cause = "ERR_ACCESS_TARGET_RELATIONSHIP_NOT_FOUND";
                    break;
                case 5124:
                    cause = "ERR_ACCESS_CANNOT_CREATE";
                    break;
                case 5125:
                    cause = "ERR_ACCESS_SYNTAX_ERROR";
                    break;
                case 5126:
                    cause = "ERR_ACCESS_CANNOT_FIND_CONTENT_TYPES_PART";
                    break;
                case 5127:
                    cause = "ERR_ACCESS_UNKNOWN_PAGE";
                    break;
                case 5128:
                    cause = "ERR_ACCESS_INTERNAL_OVERFLOW";
                    break;
                case 5129:
                    cause = "ERR_ACCESS_CANNOT_ACCESS_EXTERNAL_FILE";
                    break;
                case 5136:
                    cause = "ERR_ACCESS_CANNOT_COPY_FILE";
                    break;
                case 5137:
                    cause = "ERR_ACCESS_UNKNOWN_DOCUMENT";
                    break;
                case 5138:
                    cause = "ERR_ACCESS_PART_NAME_ALREADY_IN_USE";
                    break;
                case 5139:
                    cause = "ERR_ACCESS_FONT_CANNOT_READ";
                    break;
                case 5140:
                    cause = "ERR_ACCESS_FONT_ILLEGAL_FILE";
                    break;
                case 5141:
                    cause = "ERR_ACCESS_FONT_ILLEGAL_UUID";
                    break;
                case 5142:
                    cause = "ERR_ACCESS_IMAGE_NOT_IN_MEMORY";
                    break;
                case 5143:
                    cause = "ERR_ACCESS_IMAGE_PNG_ERROR";
                    break;
                case 5144:
                    cause = "ERR_ACCESS_IMAGE_TIFF_ERROR";
                    break;
                case 5145:
                    cause = "ERR_ACCESS_UNKNOWN_IMAGE_FORMAT";
                    break;
                case 5153:
                    cause = "ERR_ACCESS_MALFORMED_XPS";
                    break;
                case 5154:
                    cause = "ERR_ACCESS_IMAGE_JPG_ERROR";
                    break;

                case 5377:
                    cause = "ERR_WRITE_CANNOT_DETERMINE_PART_DATA_SOURCE";
                    break;

                case 5633:
                    cause = "ERR_OBJECT_NO_CORE_PROPERTIES";
                    break;
                case 5634:
                    cause = "ERR_OBJECT_NO_FIXED_DOCUMENT_SEQUENCE";
                    break;
                case 5635:
                    cause = "ERR_OBJECT_DOCUMENT_NOT_FOUND";
                    break;
                case 5636:
                    cause = "ERR_OBJECT_NO_THUMBNAIL";
                    break;
                case 5637:
                    cause = "ERR_OBJECT_NO_PACKAGE";
                    break;
                case 5638:
                    cause = "ERR_OBJECT_PAGE_NOT_FOUND";
                    break;
                case 5639:
                    cause = "ERR_OBJECT_FONT_NOT_FOUND";
                    break;
                case 5640:
                    cause = "ERR_OBJECT_ATTRIBUTE_NOT_FOUND";
                    break;
                case 5641:
                    cause = "ERR_OBJECT_NOT_FOUND";
                    break;
                case 5648:
                    cause = "ERR_OBJECT_PARSE_ERROR_ENUM";
                    break;
                case 5649:
                    cause = "ERR_OBJECT_PARSE_ERROR";
                    break;
                case 5651:
                    cause = "ERR_OBJECT_CANNOT_FIND_DATA";
                    break;
                case 5652:
                    cause = "ERR_OBJECT_TYPE_MISMATCH";
                    break;
                case 5653:
                    cause = "ERR_OBJECT_RESOURCE_DICTIONARY_NOT_FOUND";
                    break;

                case 5889:
                    cause = "ERR_RUNNER_UNKNOWN_ACTION";
                    break;

                case 6145:
                    cause = "ERR_CANNOT_GENERATE_PREVIEW";
                    break;
                case 6401:
                    cause = "ERR_FREETYPE_FONT_SIZE";
                    break;
                case 6402:
                    cause = "ERR_UNSUPPORTED";
                    break;

                case 32768:
                    cause = "ERR_ACCESS_IMAGE_HDPHOTO_ERROR";
                    break;

                default:
                    // With no symbolic name, the message carries a null cause, so only the raw
                    // number identifies the error.
                    cause = null;
                    break;
            }

            // Passes the shared DravoTia code, no path (null), the raw number formatted with the
            // invariant culture so its digits do not vary with locale, then the template and the
            // cause as its format argument.
            return SheetMessage.CreateMessage(DravotiaErrorCode, null, dravotiaErrorCode.ToString(CultureInfo.InvariantCulture), Resources.Sheet_DravoTiaErrorMessage, cause);
        }

        #endregion DravoTia Messages

        #region Win32 Messages

        /// <summary>
        /// Maps six Windows error numbers to their own codes and Core resource templates, and sends
        /// any other number to the unexpected-error code. The path is always passed as the second
        /// argument. It is also a template argument for access denied, file not found, path not
        /// found and sharing violation, but not for disk full, invalid name or the fallback. For
        /// example, 32 gives code 19021 with the text "32".
        /// </summary>
        public static SheetMessage Win32Message(int win32ErrorCode, string path)
        {
            //note: MSDN defines more HRESULT codes (http://msdn.microsoft.com/en-us/library/ms681385(VS.85).aspx), but
            //  the following are a representative sample of the most likely errors
            var hResult = win32ErrorCode.ToString(CultureInfo.InvariantCulture);

            switch (win32ErrorCode)
            {
                case 5://ERROR_ACCESS_DENIED
                    return SheetMessage.CreateMessage(AccessIsDeniedErrorCode, path, hResult, CoreResources.Utilities_AccessIsDenied, path);
                case 112://ERROR_DISK_FULL
                    return SheetMessage.CreateMessage(DiskIsFullErrorCode, path, hResult, CoreResources.Utilities_DiskIsFull);
                case 2://ERROR_FILE_NOT_FOUND
                    return SheetMessage.CreateMessage(FileNotFoundErrorCode, path, hResult, CoreResources.Utilities_FileNotFoundViolation, path);
                case 123://ERROR_INVALID_NAME
                    return SheetMessage.CreateMessage(InvalidNameErrorCode, path, hResult, CoreResources.Utilities_InvalidName);
                case 3://ERROR_PATH_NOT_FOUND
                    return SheetMessage.CreateMessage(PathNotFoundErrorCode, path, hResult, CoreResources.Utilities_PathNotFoundViolation, path);
                case 32://ERROR_SHARING_VIOLATION
                    return SheetMessage.CreateMessage(SharingViolationErrorCode, path, hResult, CoreResources.Utilities_SharingViolation, path);
                default:
                    // Every number not listed above, for example 87, ends up here with code 19027
                    // and a template that takes no path argument.
                    return SheetMessage.CreateMessage(UnexpectedWindowsErrorCode, path, hResult, CoreResources.Utilities_UnexpectedWindows);
            }
        }

        #endregion Win32 Messages

        #region Compensation Protocol Messages

        /// <summary>
        /// The detector name and the model's maximum name length are the two format arguments. The
        /// full type name is needed because, inside this namespace, a bare Sheet resolves to the
        /// SELRODEX.Kaluza.UI.Sheet namespace rather than the model type.
        /// </summary>
        internal static KaluzaMessage CompensationProtocolDetectorTooLongError(string detector)
        {
            return new KaluzaMessage(
                CompensationProtocolDetectorTooLongErrorCode,
                Resources.CreateCompensationProtocolAction_NameTooLongError,
                detector,
                SELRODEX.Kaluza.Model.Sheet.MaximumNameLength);
        }

        internal static KaluzaMessage CompensationProtocolCouldNotCreateSheetError(string detector)
        {
            // Takes the detector name as the only format argument and uses the type-less
            // constructor overload, as the compensation protocol and add-all-plots factories do.
            return new KaluzaMessage(CompensationProtocolCouldNotCreateSheetErrorCode, Resources.CreateCompensationProtocolAction_CouldNotCreateSheetError, detector);
        }

        #endregion
    }
}
