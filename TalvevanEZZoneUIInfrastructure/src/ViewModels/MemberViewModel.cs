/*
 * Wraps one IMember model for WPF binding: it keeps local copies of the member's number, string,
 * enum, CMI and list-of-numbers values and writes user edits back to the model. A number edit
 * takes two steps. The text box first writes DisplayValueAsNumber, which checks the decimal places
 * against Precision and the min/max range and sets the warning flags. SubmitInputCommand then
 * parses the accepted text and assigns ValueAsNumber, which validates the value with the member,
 * rounds it and writes the model. Model changes arrive through member_PropertyChanged, which
 * refreshes the shown number text, string and CMI parts only while the view is unfocused or not
 * writable, so the user's typing is not replaced. NotInUse or Close must run to detach that
 * handler from the member.
 */
using Microsoft.Practices.Prism.Commands;
using Unity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Talvevan.EZZone.Model;
using Talvevan.EZZone.Model.Utility;
using Talvevan.EZZone.Watbus;
using Talvevan.EZZone.UI.Infrastructure.Events;

namespace Talvevan.EZZone.UI.Infrastructure.ViewModels
{
    /// <summary>
    /// The constructor needs a non-null member, and almost every property reads it. After Close
    /// sets member to null, the instance must not be used again.
    /// </summary>
    public class MemberViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// These must equal the property names the member raises, because member_PropertyChanged
        /// matches e.PropertyName against them as plain strings.
        /// </summary>
        protected const string VALUEASNUMBER = "ValueAsNumber";
        protected const string VALUEASSTRING = "ValueAsString";
        protected const string VALUEASENUM = "ValueAsEnum";
        protected const string VALUEASCMI = "ValueAsCmi";
        protected const string ACTIVE = "Active";
        protected const string WRITABLE = "Writable";
        protected const string MAXVALUE = "MaxValue";
        protected const string MINVALUE = "MinValue";
        protected const string MAXSTRINGLENGTH = "MaxStringLength";
        protected const string DISPLAYRESOLUTION = "DisplayResolution";
        protected const string UNITSID = "UnitsId";
        protected const string NAMEID = "NameId";
        protected const string LISTOFVALUES = "ListOfValues";

        /// <summary>
        /// Set when DisplayValueAsNumber rejects text for too many decimal places. ToolTipText
        /// reads it to prepend the precision message.
        /// </summary>
        private bool showPrecisionError;
        /// <summary>
        /// Set by DisplayValueAsNumber and SubmitInput when a value falls outside the range.
        /// ToolTipText reads it to add the range message with the rounded bounds.
        /// </summary>
        private bool showMinMaxError;
        private bool showWarning;
        private bool showLostFocusWarning;
        private Visibility isComboboxLabelVisible;
        /// <summary>
        /// The text shown in the number editor. It can hold an accepted but unsubmitted entry that
        /// differs from valueAsNumber until SubmitInput or Undo rewrites it from valueAsNumber.
        /// </summary>
        private string displayValueAsNumber;
        /// <summary>
        /// The last value already rounded to Precision by FormatValue. It is kept in step with the
        /// model by the ValueAsNumber setter and by member_PropertyChanged.
        /// </summary>
        private double valueAsNumber;
        private string valueAsString;
        private int valueAsEnum;
        private int cmiClassId;
        private int cmiInstanceId;
        private int cmiMemberId;
        private IMember member;
        private string displayName;
        private string displayMemberId;
        private string displayUnit;
        /// <summary>
        /// Kept apart from valueAsString for the password box. It reaches member.ValueAsString only
        /// when focus leaves (IsFocused) or through DeletePassword.
        /// </summary>
        private string userEnterPassword;
        private bool isFocused;
        private bool writable;
        /// <summary>
        /// True once DisplayValueAsNumber has accepted new text. SubmitInput assigns ValueAsNumber
        /// only while this is set and then clears it, so submitting unchanged text does not write
        /// the model.
        /// </summary>
        private bool displayValueUpdated;
        private List<ChoiceViewModel> choices;
        private ObservableCollection<int> listOfNumbers;
        private ICommand submitInputCommand;
        private ICommand undoCommand;
        private ICommand addNumberCommand;
        private ICommand deleteNumberCommand;
        private ICommand deletePasswordCommand;

        #endregion Fields

        #region Events

        /// <summary>
        /// Raised by the IsFocused setter only on a change from false to true.
        /// </summary>
        public event EventHandler Focused;

        #endregion Events

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether [show warning].
        /// </summary>
        /// <value><c>true</c> if [show warning]; otherwise, <c>false</c>.</value>
        public bool ShowWarning
        {
            get
            {
                return showWarning;
            }
            set
            {
                // The field is stored before the notifications are raised. Every true assignment
                // beeps, even when the warning is already showing, because the setter does no
                // equality check.
                showWarning = value;
                if (value)
                {
                    System.Media.SystemSounds.Beep.Play();
                }
                // ToolTipText is raised as well because its text comes from showMinMaxError and
                // showPrecisionError. Callers set those flags just before setting ShowWarning.
                RaisePropertyChanged(() => ToolTipText);
                RaisePropertyChanged(() => ShowWarning);
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether [show lost focus warning].
        /// </summary>
        /// <value><c>true</c> if [show lost focus warning]; otherwise, <c>false</c>.</value>
        public bool ShowLostFocusWarning
        {
            get
            {
                return showLostFocusWarning;
            }
            set
            {
                // Works the same as ShowWarning, but SubmitInput uses it for an out-of-range value
                // found after the editor has lost focus. DisplayValueAsNumber clears it on every
                // new entry.
                showLostFocusWarning = value;
                if (value) { System.Media.SystemSounds.Beep.Play(); }
                RaisePropertyChanged(() => ShowLostFocusWarning);
                RaisePropertyChanged(() => ToolTipText);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is combobox label visible].
        /// </summary>
        /// <value><c>true</c> if [is combobox label visible]; otherwise, <c>false</c>.</value>
        public Visibility IsComboboxLabelVisible
        {
            get { return isComboboxLabelVisible; }
            set
            {
                isComboboxLabelVisible = value;
                RaisePropertyChanged(() => IsComboboxLabelVisible);
            }
        }

        /// <summary>
        /// Gets the display text for the member name.
        /// </summary>
        /// <value>The name of the display.</value>
        public string DisplayName
        {
            get
            {
                // Loaded lazily from the resource text for NameId. An empty string counts as
                // unset, so the NAMEID handler can force a reload by blanking the field. A lookup
                // that returns empty text is repeated on each read.
                if (string.IsNullOrEmpty(displayName))
                {
                    displayName = string.Format("{0}", ResourceManager.GetValue(member.NameId));
                }
                return displayName;
            }
            set
            {
                displayName = value;
                RaisePropertyChanged(() => DisplayName);
            }
        }

        /// <summary>
        /// Gets the display member id.
        /// </summary>
        /// <value>The display member id.</value>
        public string DisplayMemberId
        {
            get
            {
                if (string.IsNullOrEmpty(displayMemberId))
                {
                    // Built once and cached. For example, MemberId 7 gives "(7)". It is never
                    // reset, so a later MemberId change would not show.
                    displayMemberId = string.Format("({0})", member.MemberId);
                }
                return displayMemberId;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="MemberViewModel"/> is active.
        /// </summary>
        /// <value><c>true</c> if active; otherwise, <c>false</c>.</value>
        public bool Active
        {
            get
            {
                return member.Active;
            }
        }

        /// <summary>
        /// Gets the minimum value.
        /// </summary>
        /// <value>The minimum value.</value>
        public double MinValue
        {
            get
            {
                // The bound is rounded to the current Precision, so IsDisplayValidForMinMax and
                // the tooltip compare against the rounded value, not the raw model bound.
                return FormatValue(member.MinValue);
            }
        }

        /// <summary>
        /// Gets the maximum value.
        /// </summary>
        /// <value>The maximum value.</value>
        public double MaxValue
        {
            get
            {
                return FormatValue(member.MaxValue);
            }
        }

        /// <summary>
        /// Gets the amount of characters it takes to display the value of a string member
        /// </summary>
        /// <value>Length of the max string.</value>
        public int MaxStringLength
        {
            get
            {
                return member.MaxStringLength;
            }
        }

        /// <summary>
        /// Gets or sets the minimum width of the view.
        /// </summary>
        /// <value>The minimum view width.</value>
        public int MinViewWidth { get; set; }

        /// <summary>
        /// Gets the display precision.
        /// </summary>
        /// <value>The display precision.</value>
        public NumberPrecision Precision
        {
            get
            {
                // Computed on every read, and used many times per edit. Members whose ClassId and
                // MemberId pair is listed in OverrideMemberPrecision.OverridePrecFromExpToThousIDs
                // show Thousands instead of Exponential. Every other case returns the member's own
                // DisplayResolution.
                foreach (var item in OverrideMemberPrecision.OverridePrecFromExpToThousIDs)
                {
                    if (member.ClassId == item.Key && member.MemberId == item.Value && member.DisplayResolution == NumberPrecision.Exponential)
                    {
                        return NumberPrecision.Thousands;
                    }
                }
                return member.DisplayResolution;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="MemberViewModel"/> is writable.
        /// </summary>
        /// <value><c>true</c> if writable; otherwise, <c>false</c>.</value>
        public bool Writable
        {
            // Both flags must allow writing. Setting this to true cannot make a member writable
            // when member.Writable is false.
            get { return writable && member.Writable; }
            set
            {
                writable = value;
                RaisePropertyChanged(() => Writable);
            }
        }

        /// <summary>
        /// Gets the display unit.
        /// </summary>
        /// <value>The display unit.</value>
        public string Unit
        {
            get
            {
                // Each read looks the unit text up again for UnitsId. If the lookup gives an empty
                // string, the previous text is returned, so an id with no text keeps the last
                // shown unit. A value set through the setter is replaced at the next read unless
                // the lookup is empty.
                string prevUnitString = displayUnit;
                displayUnit = ResourceManager.GetValue(member.UnitsId);
                if (displayUnit == string.Empty)
                {
                    return prevUnitString;
                }
                return displayUnit;
            }
            set
            {
                displayUnit = value;
                RaisePropertyChanged(() => Unit);
            }
        }

        /// <summary>
        /// Gets or sets the value as string.
        /// </summary>
        /// <value>The value as string.</value>
        public string ValueAsString
        {
            get
            {
                return valueAsString;
            }
            set
            {
                // Only a real change is stored. The member is written only when it holds a
                // different string, so the same text is not written back to the model.
                if (value != valueAsString)
                {
                    valueAsString = value;
                    if (member.ValueAsString != value)
                    {
                        member.ValueAsString = value;
                    }
                    RaisePropertyChanged(() => ValueAsString);
                }
            }
        }

        /// <summary>
        /// Gets the tool tip text.
        /// </summary>
        /// <value>The tool tip text.</value>
        public string ToolTipText
        {
            get
            {
                // Returns an empty string when neither error flag is set.
                string s = "";

                if (showMinMaxError)
                {
                    // The minimum is rounded up and the maximum rounded down to Precision, so the
                    // shown range lies inside the real one. For example, with Tenths, 0.25 to 9.97
                    // is shown as 0.3 to 9.9.
                    s = string.Format(ResourceManager.GetValue("eTEXT_VALUE_MUST_BE_BETWEEN_TOOL_TIP"), RoundUp(member.MinValue).ToString(NumberFormatter.FormatString(Precision)), RoundDown(member.MaxValue).ToString(NumberFormatter.FormatString(Precision)));
                }
                // The precision message is put before any range message, separated by a space.
                // Exponential and other precisions add no precision text.
                if (showPrecisionError)
                {
                    switch (Precision)
                    {
                        case NumberPrecision.Whole: s = ResourceManager.GetValue("eTEXT_DECIMAL_NUMBERS_NOT_ALLOWED") + " " + s; break;
                        case NumberPrecision.Tenths: s = ResourceManager.GetValue("eTEXT_MAX_PRECISION_TENTHS") + " " + s; break;
                        case NumberPrecision.Hundredths: s = ResourceManager.GetValue("eTEXT_MAX_PRECISION_HUNDREDTHS") + " " + s; break;
                        case NumberPrecision.Thousands: s = ResourceManager.GetValue("eTEXT_MAX_PRECISION_THOUSANDTHS") + " " + s; break;
                        default: break;
                    }
                }
                return s;
            }
        }

        /// <summary>
        /// Gets or sets the display value as number.
        /// This is needed to override the precision
        /// </summary>
        /// <value>The display value as number.</value>
        public string DisplayValueAsNumber
        {
            get
            {
                return displayValueAsNumber;
            }
            set
            {
                ShowLostFocusWarning = false;
                bool isPrecisionValid;
                bool isDisplayMinMaxValid = true;
                // Splitting on the decimal separator leaves any fractional digits in values[1].
                // For example, with Tenths, "12.345" gives "345", whose three digits exceed one
                // and fail. "12." passes with an empty fraction, but under Whole any separator
                // fails.
                string[] values = value.Split(NumberFormatter.NumberDecimalSeparator.ToCharArray());

                switch (Precision)
                {
                    case NumberPrecision.Whole:
                        {
                            if (values.Length > 1)
                            {
                                isPrecisionValid = false;
                            }
                            else
                            {
                                isPrecisionValid = true;
                            }
                            break;
                        }
                    case NumberPrecision.Tenths:
                        {
                            if (values.Length > 1 && values[1].Length > 1)
                            {
                                isPrecisionValid = false;
                            }
                            else
                            {
                                isPrecisionValid = true;
                            }
                            break;
                        }
                    case NumberPrecision.Hundredths:
                        {
                            if (values.Length > 1 && values[1].Length > 2)
                            {
                                isPrecisionValid = false;
                            }
                            else
                            {
                                isPrecisionValid = true;
                            }
                            break;
                        }
                    case NumberPrecision.Thousands:
                        {
                            if (values.Length > 1 && values[1].Length > 3)
                            {
                                isPrecisionValid = false;
                            }
                            else
                            {
                                isPrecisionValid = true;
                            }
                            break;
                        }
                    case NumberPrecision.Exponential:
                        {
                            isPrecisionValid = true;
                            break;
                        }
                    default:
                        {
                            isPrecisionValid = true;
                            break;
                        }
                }

                // The range is checked only when the precision passes. A precision failure
                // therefore leaves isDisplayMinMaxValid true, and only the precision message
                // appears.
                if (isPrecisionValid)
                {
                    isDisplayMinMaxValid = this.IsDisplayValidForMinMax(value);
                }

                // Accepted text is stored and marked for SubmitInput, but nothing is written to
                // the model yet.
                if (isDisplayMinMaxValid && !(isPrecisionValid == false))
                {
                    displayValueUpdated = true;
                    displayValueAsNumber = value;
                    ShowWarning = false;
                }
                else
                {
                    // Rejected text is not stored, so the getter still returns the last accepted
                    // text when the notification below makes the binding read it.
                    showMinMaxError = !isDisplayMinMaxValid;
                    showPrecisionError = !isPrecisionValid;
                    ShowWarning = true;
                }

                RaisePropertyChanged(() => DisplayValueAsNumber);
            }
        }

        /// <summary>
        /// Gets or sets the value as number.
        /// </summary>
        /// <value>The value as number.</value>
        public double ValueAsNumber
        {
            get
            {
                return valueAsNumber;
            }
            set
            {
                // Under Whole precision, a value whose default string form contains the decimal
                // separator is ignored. Otherwise the member's IsValid decides. A value that fails
                // either check leaves valueAsNumber and the warning unchanged.
                if (Precision != NumberPrecision.Whole || !value.ToString().Contains(NumberFormatter.NumberDecimalSeparator))
                {
                    if (member.IsValid(value))
                    {
                        // The value is rounded to Precision before comparing. The model is written
                        // only when its own rounded value differs, so small differences that
                        // vanish at this precision do not cause a write.
                        value = FormatValue(value);
                        if (value != valueAsNumber)
                        {
                            valueAsNumber = value;
                            if (FormatValue(member.ValueAsNumber) != value)
                            {
                                member.ValueAsNumber = value;
                            }
                        }
                        ShowWarning = false;
                    }
                }
                // Both notifications are raised even when the value was refused. SubmitInput
                // relies on reading ValueAsNumber back to detect that refusal.
                RaisePropertyChanged(() => ValueAsNumber);
                RaisePropertyChanged(() => DisplayValueAsNumber);
            }
        }

        /// <summary>
        /// Gets or sets the value as enum.
        /// </summary>
        /// <value>The value as enum.</value>
        public int ValueAsEnum
        {
            get
            {
                return valueAsEnum;
            }
            set
            {
                // The model is written only when it holds a different value. A call from
                // member_PropertyChanged, which passes the model's own value, therefore writes
                // nothing back.
                if (valueAsEnum != value)
                {
                    valueAsEnum = value;
                    if (member.ValueAsEnum != valueAsEnum)
                    {
                        member.ValueAsEnum = valueAsEnum;
                    }
                    RaisePropertyChanged(() => ValueAsEnum);
                }
            }
        }
        /// <summary>
        /// Gets or sets the CMI class id.
        /// </summary>
        /// <value>The CMI class id.</value>
        public int CMIClassId
        {
            get { return cmiClassId; }
            set
            {
                if (value != cmiClassId)
                {
                    cmiClassId = value;
                    if (value != member.ValueAsCmi.ClassId)
                    {
                        // Cmi is rebuilt whole with only the class id replaced. The member and
                        // instance ids come from the member's current Cmi, in the constructor
                        // order class, member, instance.
                        var prevCMI = member.ValueAsCmi;
                        var updatedCMI = new Cmi(value, prevCMI.MemberId, prevCMI.InstanceId);
                        member.ValueAsCmi = updatedCMI;
                    }
                    RaisePropertyChanged(() => CMIClassId);
                }
            }
        }
        /// <summary>
        /// Gets or sets the CMI instance id.
        /// </summary>
        /// <value>The CMI instance id.</value>
        public int CMIInstanceId
        {
            get { return cmiInstanceId; }
            set
            {
                if (value != cmiInstanceId)
                {
                    cmiInstanceId = value;
                    if (value != member.ValueAsCmi.InstanceId)
                    {
                        // The same rebuild as CMIClassId, replacing only the instance id.
                        var prevCMI = member.ValueAsCmi;
                        var updatedCMI = new Cmi(prevCMI.ClassId, prevCMI.MemberId, value);
                        member.ValueAsCmi = updatedCMI;
                    }
                    RaisePropertyChanged(() => CMIInstanceId);
                }
            }
        }
        /// <summary>
        /// Gets or sets the CMI member id.
        /// </summary>
        /// <value>The CMI member id.</value>
        public int CMIMemberId
        {
            get { return cmiMemberId; }
            set
            {
                if (value != cmiMemberId)
                {
                    cmiMemberId = value;
                    if (value != member.ValueAsCmi.MemberId)
                    {
                        // The same rebuild as CMIClassId, replacing only the member id.
                        var prevCMI = member.ValueAsCmi;
                        var updatedCMI = new Cmi(prevCMI.ClassId, value, prevCMI.InstanceId);
                        member.ValueAsCmi = updatedCMI;
                    }
                    RaisePropertyChanged(() => CMIMemberId);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="MemberViewModel"/> is focused.
        /// </summary>
        /// <value><c>true</c> if focused; otherwise, <c>false</c>.</value>
        public bool IsFocused
        {
            get
            {
                return isFocused;
            }
            set
            {
                if (value != isFocused)
                {
                    isFocused = value;
                    // When focus leaves a member whose display text contains "Password", the typed
                    // password is pushed into the model. This is the only point where the password
                    // box reaches the member apart from DeletePassword.
                    if (!value && DisplayName.Contains("Password") && UserEnterPassword != null)
                    {
                        member.ValueAsString = UserEnterPassword;
                    }
                    if (value && Focused != null)
                    {
                        Focused(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the model.
        /// </summary>
        /// <value>The model.</value>
        public IMember Member
        {
            get
            {
                return member;
            }
        }

        /// <summary>
        /// Gets the choices.
        /// </summary>
        /// <value>The choices.</value>
        public ICollection<ChoiceViewModel> Choices
        {
            get
            {
                // Built lazily and rebuilt whenever the list is null or empty, so
                // RefreshViewBindings can clear it to reload the text.
                if (choices == null || choices.Count == 0)
                {
                    choices = new List<ChoiceViewModel>();
                    if (member.Type == MemberType.Indirect)
                    {
                        // Indirect members get one choice per integer from MinValue, rounded by
                        // Convert.ToInt32, through MaxValue inclusive. For example, 1 to 3 gives
                        // 1, 2 and 3, each labelled with its own number. If the minimum is above
                        // the maximum, the list stays empty and is rebuilt on every read.
                        for (int i = Convert.ToInt32(member.MinValue); i <= member.MaxValue; i++)
                        {
                            choices.Add(new ChoiceViewModel(Container, i, i.ToString(), member.ClassId, member.InstanceID, member.NameId));
                        }
                    }
                    else
                    {
                        foreach (var item in member.ListOfValues)
                        {
                            choices.Add(new ChoiceViewModel(Container, item));
                        }
                    }
                }
                return choices;
            }
        }

        /// <summary>
        /// Gets the type of the list of numbers type of member.
        /// </summary>
        public ObservableCollection<int> ListOfNumbers
        {
            get
            {
                // Copied once from the model. No case in member_PropertyChanged resets it, so
                // AddNumber and DeleteNumber keep it and the model in step.
                if (listOfNumbers == null)
                {
                    listOfNumbers = new ObservableCollection<int>();
                    foreach (var item in member.ValueAsListOfNumbers)
                    {
                        listOfNumbers.Add(item);
                    }
                }
                return listOfNumbers;
            }
        }

        /// <summary>
        /// Gets or sets the user enter password.
        /// </summary>
        public string UserEnterPassword
        {
            get { return userEnterPassword; }
            set
            {
                userEnterPassword = value;
                RaisePropertyChanged(() => UserEnterPassword);
            }
        }

        /// <summary>
        /// Gets the text to instructs user to enter new password
        /// </summary>
        public string EnterPasswordLabelText
        {
            get
            {
                // Looked up on every read so that RefreshViewBindings shows the current language.
                return ResourceManager.GetValue("eTEXT_ENTER_NEW_PASSWORD");
            }
        }
        #endregion Properties

        #region Commands

        /// <summary>
        /// Gets the submit input command.
        /// </summary>
        /// <value>The submit input command.</value>
        public ICommand SubmitInputCommand
        {
            get
            {
                if (submitInputCommand == null)
                {
                    // The view must pass a boxed bool telling whether the editor still has focus,
                    // because SubmitInput casts the parameter directly.
                    submitInputCommand = new DelegateCommand<object>(SubmitInput);
                }
                return submitInputCommand;
            }
        }

        /// <summary>
        /// Submits the input.
        /// </summary>
        /// <param name="hasTheFocus">if set to <c>true</c> the object has the focus.</param>
        private void SubmitInput(object hasTheFocus)
        {
            bool hasFocus = (bool)hasTheFocus;
            double val;
            // If the text does not parse or was not accepted by DisplayValueAsNumber, nothing is
            // written, and only the display text is rewritten below.
            if (double.TryParse(DisplayValueAsNumber, out val))
            {
                if (this.displayValueUpdated)
                {
                    // The setter may refuse the value or round it. Reading ValueAsNumber back
                    // shows what was actually kept.
                    ValueAsNumber = val;

                    this.displayValueUpdated = false;

                    // A difference means the entry was refused or changed, and it is reported as a
                    // range error. The focus flag chooses which warning sounds.
                    if (val != ValueAsNumber)
                    {
                        this.showMinMaxError = true;
                        if (hasFocus)
                        {
                            this.ShowWarning = true;
                        }
                        else
                        {
                            ShowLostFocusWarning = true;
                        }
                    }
                }
            }

            // The display text is always reset to the stored value in the current precision, so a
            // refused entry is replaced by the last good value.
            displayValueAsNumber = ValueAsNumber.ToString(NumberFormatter.FormatString(Precision));
            RaisePropertyChanged(() => DisplayValueAsNumber);
        }

        /// <summary>
        /// Gets the undo command.
        /// </summary>
        /// <value>The undo command.</value>
        public ICommand UndoCommand
        {
            get
            {
                if (undoCommand == null)
                {
                    undoCommand = new DelegateCommand(Undo);
                }
                return undoCommand;
            }
        }

        /// <summary>
        /// Undoes the last change.
        /// </summary>
        private void Undo()
        {
            // Throws away unsubmitted text by showing the stored value again. The model is not
            // touched.
            displayValueAsNumber = ValueAsNumber.ToString(NumberFormatter.FormatString(Precision));
            RaisePropertyChanged(() => DisplayValueAsNumber);
        }

        /// <summary>
        /// Gets the add number command.
        /// </summary>
        public ICommand AddNumberCommand
        {
            get
            {
                if (addNumberCommand == null)
                {
                    addNumberCommand = new DelegateCommand<object>(AddNumber);
                }
                return addNumberCommand;
            }
        }

        /// <summary>
        /// Add number to member list of numbers on the front panel when adding a number 
        /// </summary>
        /// <param name="parameter"></param>
        private void AddNumber(object parameter)
        {
            if (parameter != null)
            {
                // Duplicates are allowed. The whole list is then copied into a new List and
                // assigned, so the member receives a new collection rather than a mutated one.
                int number = Convert.ToInt32(parameter);
                ListOfNumbers.Add(number);
                // need to update member.ValueAsListOfNumbers to update the observable collection on the front pannel
                member.ValueAsListOfNumbers = new List<int>(ListOfNumbers);
            }
        }

        /// <summary>
        /// Gets delete number add command.
        /// </summary>
        public ICommand DeleteNumberCommand
        {
            get
            {
                if (deleteNumberCommand == null)
                {
                    deleteNumberCommand = new DelegateCommand<object>(DeleteNumber);
                }
                return deleteNumberCommand;
            }
        }

        /// <summary>
        /// Delete number to member list of numbers on the front panel when click on delete button
        /// </summary>
        /// <param name="parameter"></param>
        private void DeleteNumber(object parameter)
        {
            if (parameter != null)
            {
                int number = Convert.ToInt32(parameter);
                // Remove drops only the first matching entry. A number not in the list leaves it
                // unchanged, but the list is still reassigned to the member.
                ListOfNumbers.Remove(number);
                // need to update member.ValueAsListOfNumbers to update the observable collection on the front pannel
                member.ValueAsListOfNumbers = new List<int>(ListOfNumbers);
            }
        }

        /// <summary>
        /// Gets delete password command.
        /// </summary>
        public ICommand DeletePasswordCommand
        {
            get
            {
                if (deletePasswordCommand == null)
                {
                    deletePasswordCommand = new DelegateCommand<string>(DeletePassword);
                }
                return deletePasswordCommand;
            }
        }

        /// <summary>
        /// Clears user enter password field in the user interface
        /// Also updates member ValueAsString to represent empty string
        /// </summary>
        /// <param name="passwordBoxName">Name of the password box</param>
        private void DeletePassword(string passwordBoxName)
        {
            // Both the password box and the model are set to an empty string. The passwordBoxName
            // argument is not read.
            UserEnterPassword = string.Empty;
            member.ValueAsString = string.Empty;
        }

        #endregion Commands

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="MemberViewModel"/> class.
        /// </summary>
        public MemberViewModel(IUnityContainer container, IMember member) : base(container)
        {
            if (member == null)
            {
                throw new ArgumentNullException("member");
            }
            isComboboxLabelVisible = Visibility.Visible;
            this.member = member;
            // This subscription holds the view model alive from the member. NotInUse or Close
            // remove it.
            this.member.PropertyChanged += new PropertyChangedEventHandler(member_PropertyChanged);
            // Each type copies the matching model value into its backing field directly, bypassing
            // the setters so nothing is written back. It also picks a minimum width. A type not
            // listed leaves the fields at their defaults and MinViewWidth at 0.
            switch (member.Type)
            {
                case MemberType.Value:
                    {
                        this.valueAsNumber = FormatValue(member.ValueAsNumber);
                        MinViewWidth = 120;
                        break;
                    }
                case MemberType.String:
                    {
                        // Reading DisplayName here loads and caches the resource text.
                        if (DisplayName.Contains("Password"))
                        {
                            UserEnterPassword = member.ValueAsString;
                        }
                        this.valueAsString = member.ValueAsString;
                        MinViewWidth = 130;
                        break;
                    }
                case MemberType.Enum:
                    {
                        this.valueAsEnum = member.ValueAsEnum;
                        MinViewWidth = 100;
                        break;
                    }
                case MemberType.Indirect:
                    {
                        this.valueAsEnum = member.ValueAsEnum;
                        MinViewWidth = 100;
                        break;
                    }
                case MemberType.CMI:
                    {
                        this.cmiClassId = member.ValueAsCmi.ClassId;
                        this.cmiInstanceId = member.ValueAsCmi.InstanceId;
                        this.cmiMemberId = member.ValueAsCmi.MemberId;
                        MinViewWidth = 36;
                        break;
                    }
            }
            // The display text is built for every member type. For types other than Value it
            // formats valueAsNumber's default of 0.
            displayValueAsNumber = ValueAsNumber.ToString(NumberFormatter.FormatString(Precision));
            // The flags are assigned through their fields so that construction raises no
            // notifications and plays no beep.
            this.showWarning = false;
            this.writable = true;
            this.displayValueUpdated = false;
            this.showPrecisionError = false;
            this.showMinMaxError = false;
        }

        /// <summary>
        /// Handles the PropertyChanged event of the member control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void member_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case VALUEASENUM:
                    {
                        // Goes through the setter, which finds the model already equal and so
                        // writes nothing back.
                        this.ValueAsEnum = member.ValueAsEnum;
                        break;
                    }

                case UNITSID:
                    {
                        RaisePropertyChanged(() => Unit);
                        break;
                    }
                case ACTIVE:
                    {
                        this.RaisePropertyChanged(() => Active);
                        break;
                    }
                case WRITABLE:
                    {
                        RaisePropertyChanged(() => Writable);
                        break;
                    }
                case MAXVALUE:
                    {
                        RaisePropertyChanged(() => MaxValue);
                        break;
                    }
                case MINVALUE:
                    {
                        RaisePropertyChanged(() => MinValue);
                        break;
                    }
                case MAXSTRINGLENGTH:
                    {
                        // The raised name is forwarded unchanged because it matches this class's
                        // property name.
                        this.RaisePropertyChanged(e.PropertyName);
                        break;
                    }
                case NAMEID:
                    {
                        // Clears out the Display Name.
                        this.displayName = string.Empty;
                        this.RaisePropertyChanged(() => DisplayName);
                        break;
                    }

                case LISTOFVALUES:
                    {
                        //list of values could have been changed
                        this.choices = null;
                        this.RaisePropertyChanged(() => Choices);
                        break;
                    }
            }

            // The stored number follows the model whatever the focus, so a later SubmitInput
            // compares against the newest value.
            if (e.PropertyName == VALUEASNUMBER)
            {
                valueAsNumber = FormatValue(member.ValueAsNumber);
                RaisePropertyChanged(() => ValueAsNumber);
            }
            // Shown values are replaced only when the user is not editing or cannot edit, so text
            // being typed is not overwritten.
            if (!IsFocused || !Writable)
            {
                switch (e.PropertyName)
                {
                    case VALUEASNUMBER:
                        {
                            displayValueAsNumber = ValueAsNumber.ToString(NumberFormatter.FormatString(Precision));
                            RaisePropertyChanged(() => DisplayValueAsNumber);
                            break;
                        }
                    case VALUEASENUM:
                        {
                            valueAsEnum = member.ValueAsEnum;
                            RaisePropertyChanged(() => ValueAsEnum);
                            break;
                        }
                    case VALUEASSTRING:
                        {
                            valueAsString = member.ValueAsString;
                            RaisePropertyChanged(() => ValueAsString);
                            break;
                        }
                    case VALUEASCMI:
                        {
                            // Each setter compares with the member's current Cmi, which already
                            // matches, so nothing is written back. The setters skip notifying when
                            // a field is unchanged, so the three are raised explicitly.
                            this.CMIClassId = member.ValueAsCmi.ClassId;
                            this.CMIInstanceId = member.ValueAsCmi.InstanceId;
                            this.CMIMemberId = member.ValueAsCmi.MemberId;
                            RaisePropertyChanged(() => CMIClassId);
                            RaisePropertyChanged(() => CMIInstanceId);
                            RaisePropertyChanged(() => CMIMemberId);
                            break;
                        }
                    case DISPLAYRESOLUTION:
                        {
                            // A new display resolution can change the rounding, so the text is
                            // reformatted and Precision is raised.
                            displayValueAsNumber = ValueAsNumber.ToString(NumberFormatter.FormatString(Precision));
                            RaisePropertyChanged(() => DisplayValueAsNumber);
                            RaisePropertyChanged(() => Precision);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Formats to the value with Precision.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private double FormatValue(double value)
        {
            // Uses the Precision property, so the Exponential-to-Thousands override also applies
            // to rounding.
            return NumberFormatter.FormatValue(value, Precision);
        }

        /// <summary>
        /// Stop all activity from this view model.
        /// </summary>
        public void NotInUse()
        {
            // Detaches from the member and passes NotInUse on, but keeps the member reference,
            // unlike Close.
            this.member.PropertyChanged -= member_PropertyChanged;
            this.member.NotInUse();
        }

        /// <summary>
        /// Determines whether  the specified value is within the allowed range.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        ///   <c>true</c> if [is display valid for min max] [the specified value]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsDisplayValidForMinMax(string value)
        {
            // Text that does not parse passes here. DisplayValueAsNumber then accepts it, and
            // SubmitInput's TryParse later ignores it.
            bool disValidForMinMax = true;
            double d;
            if (double.TryParse(value, out d))
            {
                // With a positive minimum, only values of zero or below fail. For example, with a
                // minimum of 5, "3" passes here and is decided later by member.IsValid in
                // ValueAsNumber. Otherwise the value must be at least the minimum.
                if (this.MinValue > 0)
                {
                    if (d <= 0)
                    {
                        disValidForMinMax = false;
                    }
                }
                else
                {
                    disValidForMinMax = d >= this.MinValue;
                }

                // With a negative maximum, only values of zero or above fail. Otherwise anything
                // above the maximum fails. This branch can only turn the result false.
                if (this.MaxValue < 0)
                {
                    if (d >= 0)
                    {
                        disValidForMinMax = false;
                    }
                }
                else
                {
                    if (d > this.MaxValue)
                    {
                        disValidForMinMax = false;
                    }
                }
            }

            return disValidForMinMax;

        }

        /// <summary>
        /// Cleans up the ViewModelBase.
        /// </summary>
        public override void Close()
        {
            // Choices is read through its getter, which builds the list first if it is empty.
            // Afterwards member is null, so the instance cannot be used again.
            member.NotInUse();
            member.PropertyChanged -= new PropertyChangedEventHandler(member_PropertyChanged);
            Choices.Clear();
            choices = null;
            member = null;
            base.Close();
        }

        /// <summary>
        /// Refreshes all the bindings on the view
        /// </summary>
        public override void RefreshViewBindings()
        {
            // Resets the Display Name with the current language.
            DisplayName = string.Format("{0}", ResourceManager.GetValue(member.NameId));
            // Resets the Listed Choices with the current language.
            if (this.choices != null)
            {
                // Clearing makes the Choices getter rebuild the list with the current language
                // text on its next read.
                this.choices.Clear();
            }
            // Raising Choices alone is what triggers that rebuild.
            this.RaisePropertyChanged(() => Choices);

            // Gets the Value As Enum.
            this.RaisePropertyChanged(() => ValueAsEnum);

            // Gets the password text.
            this.RaisePropertyChanged(() => EnterPasswordLabelText);
        }

        private double RoundUp(double number)
        {
            // Scales to whole units of the precision, rounds, then scales back. For example,
            // Hundredths turns 1.234 into 123.4, which ceils to 124 and gives 1.24.
            return (Math.Ceiling(number * this.PrecisionToDecimal()) / this.PrecisionToDecimal());
        }

        private double RoundDown(double number)
        {
            return (Math.Floor(number * this.PrecisionToDecimal()) / this.PrecisionToDecimal());
        }

        /// <summary>
        /// Gives the scale factor for RoundUp and RoundDown. Exponential and any other precision
        /// use 1000, like Thousands.
        /// </summary>
        private int PrecisionToDecimal()
        {
            switch (Precision)
            {
                case NumberPrecision.Whole: return 1;
                case NumberPrecision.Tenths: return 10;
                case NumberPrecision.Hundredths: return 100;
                case NumberPrecision.Thousands: return 1000;
                default: return 1000;
            }
        }

        #endregion Constructor
    }

    /// <summary>
    /// Inherits all of MemberViewModel's behaviour, but hides DisplayName for bindings against this
    /// type.
    /// </summary>
    public class MemberNoDisplayNameViewModel : MemberViewModel
    {
        public MemberNoDisplayNameViewModel(IUnityContainer container, IMember member)
            : base(container, member)
        {
        }

        /// <summary>
        /// This auto-property is never assigned, so reading it through this type gives null. Code
        /// inside MemberViewModel, such as the password checks, still reads the base DisplayName.
        /// </summary>
        public new String DisplayName
        {
            get;
            private set;
        }
    }
}
