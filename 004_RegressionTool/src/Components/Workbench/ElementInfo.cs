/*
 * Describes one column of a compared file for a workbench view: its header and sample value, a
 * data type with date and numeric formats, show/compare/key flags, a symmetric tolerance band and
 * the name of a mapped file 1 column. Each setter raises a property-change notification through
 * the helper base, and several setters drive others. The three flags keep key and compare
 * exclusive and make each imply show, DataType and DataTypeIndex keep each other in step and reset
 * formats, and Tolerance rewrites both bounds. DetectDataType infers the type from the sample
 * value, and MappedItemChanged reports each remapping with its old and new names.
 */
namespace RegressionTool.Components.Workbench
{
    using System.Collections.ObjectModel;
    using Helpers;
    using System;
    using System.Globalization;
    using System.Linq;

    public class ElementInfo : NotifyPropertyChangedHelper
    {
        #region Private field

        private static int TOLERANCE_DEFAULT = 0;
        private static string DATE_FORMAT_DEFAULT = "yyyyMMdd";
        private static string NUMERIC_FORMAT_DEFAULT = "###.##";
        /// <summary>
        /// DetectDataType tries these in this order, and the first format that parses the sample
        /// value exactly becomes the element's DateFormat.
        /// </summary>
        private static readonly string[] DATE_FORMATS = { "yyyy-MM-dd", "yyyy/MM/dd", "dd.MM.yyyy", "MM/dd/yyyy", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss" };
        private string mappedItem;

        private string numericFormat;
        private string dateFormat;
        /// <summary>
        /// Index 0 is CHARACTER, 1 is NUMERIC and any other value is DATE, as mapped by the
        /// DataType and DataTypeIndex setters.
        /// </summary>
        private int dataTypeIndex = 0;
        private int toleranceTypeIndex = 0;
        private int _DefaultIndex = 0;

        private bool isForShowing = true;
        private bool isForCompare = true;
        private bool isPrimaryKey = false;
        private DataTypeEnum dataType;

        private double tolerance = TOLERANCE_DEFAULT;
        /// <summary>
        /// The bounds stay infinite until Tolerance is assigned, so an element built with the
        /// parameterless constructor has an unbounded band while Tolerance reads 0.
        /// </summary>
        private double _LeftTolerance = double.NegativeInfinity;
        private double _RightTolerance = double.PositiveInfinity;

        #endregion

        #region Public properties

        /// <summary> Column header.</summary>
        public string Header { get; private set; }

        /// <summary> Column value.</summary>
        public string Value { get; private set; }

        /// <summary> File 1 columns for mapping.</summary>
        public ObservableCollection<string> AvailableMappingElements { get; set; }

        /// <summary>
        /// Gets or sets Date format.
        /// </summary>
        public string DateFormat
        {
            get => dateFormat;
            set
            {
                if (dateFormat != value)
                {
                    dateFormat = value;
                    NotifyPropertyChanged(nameof(DateFormat));
                }
            }
        }

        /// <summary>
        /// Gets or sets Numeric format.
        /// </summary>
        public string NumericFormat
        {
            get => numericFormat;
            set
            {
                if (numericFormat != value)
                {
                    numericFormat = value;
                    NotifyPropertyChanged(nameof(NumericFormat));
                }
            }
        }

        /// <summary>
        /// Gets or sets Mapped column value.
        /// </summary>
        public string MappedItem
        {
            get => mappedItem;
            set
            {
                if (mappedItem != value)
                {
                    // The old value is captured before the field is overwritten so the event can
                    // report both; handlers run after PropertyChanged and already see the new
                    // value through MappedItem.
                    string oldValue = mappedItem;
                    mappedItem = value;
                    NotifyPropertyChanged(nameof(MappedItem));
                    MappedItemChanged?.Invoke(this, oldValue, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is key.
        /// </summary>
        public bool IsPrimaryKey
        {
            get
            {
                return isPrimaryKey;
            }
            set
            {
                if (isPrimaryKey != value)
                {
                    isPrimaryKey = value;

                    // If key - check single.
                    if (isPrimaryKey)
                    {
                        // The field is set before these calls, and each flag setter returns early
                        // when its value is unchanged, so the setters calling each other stop
                        // after one pass; a key column ends up shown and not compared.
                        IsForShowing = true;
                        IsForCompare = false;
                    }
                    NotifyPropertyChanged(nameof(IsPrimaryKey));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the element is shown or not.
        /// </summary>
        public bool IsForShowing
        {
            get
            {
                return isForShowing;
            }
            set
            {
                if (isForShowing != value)
                {
                    isForShowing = value;

                    // If not for show  - uncheck others.
                    if (!IsForShowing)
                    {
                        // Hiding a column clears both other flags; together with the other two
                        // setters this keeps key and compare mutually exclusive and makes each
                        // imply show.
                        IsForCompare = false;
                        IsPrimaryKey = false;
                    }
                    NotifyPropertyChanged(nameof(IsForShowing));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is file 1 element to compare or not.
        /// </summary>
        public bool IsForCompare
        {
            get
            {
                return isForCompare;
            }
            set
            {
                if (isForCompare != value)
                {
                    isForCompare = value;

                    // If for compare - check single.
                    if (isForCompare)
                    {
                        // Turning compare on forces show on and key off, the mirror of the
                        // IsPrimaryKey setter.
                        IsForShowing = true;
                        IsPrimaryKey = false;
                    }
                    NotifyPropertyChanged(nameof(IsForCompare));
                }
            }
        }

        public double Tolerance
        {
            get => tolerance;
            set
            {
                // There is no equality check, so every assignment raises all three notifications.
                // The stored value keeps its sign while the bounds use its magnitude: Tolerance =
                // -0.5 gives LeftTolerance -0.5 and RightTolerance 0.5.
                tolerance = value;
                LeftTolerance = -Math.Abs(value);    // Left should be negative.
                RightTolerance = Math.Abs(value);    // Right - positive, abs for safety.

                NotifyPropertyChanged(nameof(Tolerance));
            }
        }

        public double LeftTolerance { get => _LeftTolerance;
            set { _LeftTolerance = value; NotifyPropertyChanged(nameof(LeftTolerance)); }
        }
        public double RightTolerance { get => _RightTolerance;
            set { _RightTolerance = value; NotifyPropertyChanged(nameof(RightTolerance)); }
        }

        public int ToleranceTypeIndex
        {
            get => toleranceTypeIndex;
            set
            {
                if (toleranceTypeIndex != value)
                {
                    toleranceTypeIndex = value;

                    // Changing tolerance type resets tolerance to default.
                    Tolerance = TOLERANCE_DEFAULT;
                }
            }
        }

        public DataTypeEnum DataType
        {
            get => dataType;
            set
            {
                if (dataType != value)
                {
                    dataType = value;

                    // After the field is set, the matching index is pushed through DataTypeIndex,
                    // which may reset formats; if that index is already current nothing else
                    // changes. Any value other than CHARACTER and NUMERIC maps to index 2, which
                    // the index setter turns into DATE.
                    switch (dataType)
                    {
                        case DataTypeEnum.CHARACTER: DataTypeIndex = 0; break;
                        case DataTypeEnum.NUMERIC: DataTypeIndex = 1; break;
                        default: DataTypeIndex = 2; break;
                    }
                    NotifyPropertyChanged(nameof(DataType));
                }
            }
        }

        public int DataTypeIndex
        {
            get => dataTypeIndex;
            set
            {
                if (dataTypeIndex != value)
                {
                    // The index is stored before DataType is assigned, so the nested DataType
                    // setter finds the matching index and does not call back into this setter.
                    dataTypeIndex = value;

                    // Redetermine insides.
                    if (dataTypeIndex == 0)
                    {
                        DataType = DataTypeEnum.CHARACTER;
                        DateFormat = DATE_FORMAT_DEFAULT;
                        NumericFormat = NUMERIC_FORMAT_DEFAULT;
                    }
                    else if (dataTypeIndex == 1)
                    {
                        DataType = DataTypeEnum.NUMERIC;
                        DateFormat = DATE_FORMAT_DEFAULT;
                        NumericFormat = NUMERIC_FORMAT_DEFAULT;
                    }
                    else
                    {
                        // DATE keeps the current DateFormat, so a format chosen earlier survives
                        // the switch, while CHARACTER and NUMERIC reset both formats to the
                        // defaults.
                        DataType = DataTypeEnum.DATE;
                        NumericFormat = NUMERIC_FORMAT_DEFAULT;
                    }

                    NotifyPropertyChanged(nameof(DataTypeIndex));
                }
            }
        }

        /// <summary>
        /// Types the element by its sample value, read in the invariant culture: a number is NUMERIC, a date in one
        /// of DATE_FORMATS is DATE with that date format, anything else CHARACTER.
        /// </summary>
        public void DetectDataType()
        {
            // The date formats are searched even when the value later proves numeric; a null or
            // unmatched value leaves format null.
            string format = DATE_FORMATS.FirstOrDefault(x => DateTime.TryParseExact(Value, x, CultureInfo.InvariantCulture, DateTimeStyles.None, out _));
            // The numeric test wins over the date test. "1e3" is NUMERIC because
            // NumberStyles.Float allows exponents, while "2020-03-15" fails as a number, matches
            // "yyyy-MM-dd" and becomes DATE. A null value passes neither test and ends as
            // CHARACTER.
            DataType = double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out _) ? DataTypeEnum.NUMERIC
                : format != null ? DataTypeEnum.DATE : DataTypeEnum.CHARACTER;
            // Only DATE overwrites DateFormat; when the type changes to NUMERIC or CHARACTER, the
            // index setter has already reset both formats to the defaults.
            if (DataType == DataTypeEnum.DATE)
                DateFormat = format;
        }

        /// <summary>
        /// Unlike most setters here, this one has no equality check and notifies on every
        /// assignment.
        /// </summary>
        public int DefaultIndex { get => _DefaultIndex; set { _DefaultIndex = value; NotifyPropertyChanged(nameof(DefaultIndex)); } }
        #endregion

        /// <summary> ctor</summary>
        public ElementInfo(DataTypeEnum dataType, string header, string value, bool isPrimaryKey, int deafaultIndex, double? tolerance = null, string dateFormat = null, string numericFormat = null)
        {
            // Header and Value have private setters, so only this constructor fills them; the
            // parameterless constructor leaves them null, with show and compare on.
            Header = header;
            Value = value;
            // A true key runs the flag cascade, so a key element starts shown with compare off;
            // otherwise it starts both shown and compared.
            IsPrimaryKey = isPrimaryKey;
            DefaultIndex = deafaultIndex;
            // A null tolerance becomes 0, which sets both bounds to 0.
            Tolerance = tolerance.HasValue ? tolerance.Value : TOLERANCE_DEFAULT;
            // The type is assigned before the formats, since the index setter resets them.
            DataType = dataType;

            // A null or empty format argument falls back to the class default, replacing whatever
            // the DataType assignment left.
            if (!string.IsNullOrEmpty(dateFormat))
            {
                DateFormat = dateFormat;
            }
            else
            {
                DateFormat = DATE_FORMAT_DEFAULT;
            }

            if (!string.IsNullOrEmpty(numericFormat))
            {
                NumericFormat = numericFormat;
            }
            else
            {
                NumericFormat = NUMERIC_FORMAT_DEFAULT;
            }
        }

        /// <summary> ctor</summary>
        public ElementInfo()
        {
        }

        /// <summary>
        /// Mapped item changed event. Arguments: the element, old mapped value, new mapped value.
        /// </summary>
        public event Action<ElementInfo, string, string> MappedItemChanged;
    }
}
