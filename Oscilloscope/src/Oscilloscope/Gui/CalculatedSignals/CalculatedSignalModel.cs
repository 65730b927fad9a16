/*
 * Builds and drives the tree of calculated-signal methods from which a user derives new channels
 * from a loaded file. The constructor creates the input fields and groups and wraps each
 * calculation formula in a FormulaItem with its groups and a naming trigger. It hangs these items
 * under category nodes of mRoot, and attaches the extended set and the user formula node only when
 * the file model's Mode is at least 1. The view sets SelectedValue, and AddSignal then either
 * hands this model to FileViewModel.AddCalculatedSignal or compiles a user expression through
 * AddUserFormulaSignal. Several field instances, above all mSectionNumber, are shared by many
 * items, so a value set through one item is the same object the others read. User formulas are
 * kept in step between mUserFormulaList and the children of mUserFormulaNode by position and by
 * exact name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Text.RegularExpressions;
using System.Windows;
using Aga.Controls.Tree;
using Microsoft.Win32;
using Oscilloscope.Common;
using Oscilloscope.Data;
using Oscilloscope.Data.CalculatedSignals;
using Oscilloscope.Data.CalculatedSignals.Angle;
using Oscilloscope.Data.CalculatedSignals.Common;
using Oscilloscope.Data.CalculatedSignals.Current;
using Oscilloscope.Data.CalculatedSignals.Frequency;
using Oscilloscope.Data.CalculatedSignals.Power;
using Oscilloscope.Data.CalculatedSignals.Resistance;
using Oscilloscope.Data.CalculatedSignals.Voltage;
using TextFileHelper;

namespace Oscilloscope.Gui.CalculatedSignals
{
    /// <summary>
    /// Модель вычисляемых сигналов
    /// </summary>
    internal class CalculatedSignalModel : ViewModelBase
    {
        #region Constants

        /// <summary>
        /// Accepts a channel as a voltage input when it is analog, is not itself a
        /// CalculatedSignalData, and either its name maps to the quantity "U" through
        /// OscConstants.GetPhysicalQuantity or its unit is "V" or the Cyrillic "В", compared
        /// ignoring case. The name test runs first, and the unit is consulted only when the name
        /// gives no match and the unit is not blank. A null view model yields false, while
        /// cvm.ChartOne is read without a check of its own.
        /// </summary>
        private static bool FILTER_U(ChartViewModel cvm)
        {
            var isU = false;
            if (cvm != null && cvm.ChartOne.ChartType == ChartData.EChartType.Analog && !(cvm.ChartOne is CalculatedSignalData))
            {
                isU = "U".Equals(OscConstants.GetPhysicalQuantity(cvm.ChartOne.ChartName));
                var chU = cvm.ChartOne.Unit;
                if (!isU && (!string.IsNullOrWhiteSpace(chU)))
                    isU = chU.Equals("V", StringComparison.CurrentCultureIgnoreCase) ||
                          chU.Equals("В", StringComparison.CurrentCultureIgnoreCase);
            }
            return isU;
        }

        /// <summary>
        /// Same two-step test as FILTER_U for currents, with quantity "I" and unit "A" or the
        /// Cyrillic "А". Unlike FILTER_U it does not exclude CalculatedSignalData, so an analog
        /// calculated channel whose name or unit matches is also offered.
        /// </summary>
        private static bool FILTER_I(ChartViewModel cvm)
        {
            var isI = false;
            if (cvm != null && cvm.ChartOne.ChartType == ChartData.EChartType.Analog)
            {
                isI = "I".Equals(OscConstants.GetPhysicalQuantity(cvm.ChartOne.ChartName));
                var chU = cvm.ChartOne.Unit;
                if (!isI && (!string.IsNullOrWhiteSpace(chU)))
                    isI = chU.Equals("A", StringComparison.CurrentCultureIgnoreCase) ||
                          chU.Equals("А", StringComparison.CurrentCultureIgnoreCase);
            }
            return isI;
        }

        private static bool FILTER_ANALOG(ChartViewModel cvm)
        {
            return cvm != null && cvm.ChartOne.ChartType == ChartData.EChartType.Analog;
        }

        /// <summary>
        /// Rewrites the item name so that it ends with a space, the section number and "СШ", after
        /// dropping any previous trailing number plus "СШ". Text that does not parse as an integer
        /// leaves the name untouched, so only real section choices rename. It is the shared core of
        /// TriggerSectionNumberG1 and TriggerSectionNumberPDR, and user formula items reach it
        /// through the former.
        /// </summary>
        private static void TriggerSectionNumberCommon(FormulaItem fi, string t)
        {
            int d;
            if (!int.TryParse(t, out d))
                return;

            var fn1 = fi.NameText;
            if (!string.IsNullOrWhiteSpace(fn1))
            {
                // With ExplicitCapture only the named group d is captured, so Groups[1] holds the
                // digits and the two extra characters removed are the "СШ" suffix. Example: "I1
                // 2СШ" with t "3" matches "2СШ", cuts 1 + 2 = 3 characters to "I1 ", and ends as
                // "I1 3СШ". Digits glued to the suffix go together, so "I12СШ" loses "12" and
                // becomes "I".
                var m = new Regex("(?<d>\\d+)СШ$", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture)
                    .Match(fn1);

                if (m.Success && m.Groups.Count > 1)
                    fn1 = fn1.Substring(0, fn1.Length - (m.Groups[1].Value.Length + 2));
            }

            // Surrounding spaces are trimmed after the strip. An empty result falls back to
            // fi.Name so the suffix always has a base: a name of just "2СШ" with t "3" is stripped
            // to nothing and becomes Name + " 3СШ".
            var fn = fn1.Trim();
            if (string.IsNullOrWhiteSpace(fn)) fn = fi.Name;

            fi.NameText = fn + " " + t + "СШ";
        }

        /// <summary>
        /// Trigger for items whose only naming input is the section number. It acts only when the
        /// field's Text equals its SelectedItem taken as a string, so text that differs from the
        /// chosen list entry, or a SelectedItem that is not a string, leaves the item alone. It
        /// renames through TriggerSectionNumberCommon and then pushes the section into the other
        /// groups.
        /// </summary>
        private static void TriggerSectionNumberG1(FormulaItem fi, InputValueField f)
        {
            if (string.Compare(f.SelectedItem as string, f.Text) != 0)
                return;

            TriggerSectionNumberCommon(fi, f.Text);

            // Starts at 1 because group 0 is the group holding the section field itself. Every
            // later group gets the section text as its TagString. Groups that show a channel
            // picker are also cleared, with the field's ApplyingCurrentValue flag passed on.
            for (var i = 1; i < fi.InputGroups.Length; i++)
            {
                var g = fi.InputGroups[i];
                g.TagString = f.Text;
                if (g.InputFields.Any(x => x.IsChartListVisible)) // the section re-picks channels, not the value lists
                    g.Clear(f.ApplyingCurrentValue);
            }
        }

        /// <summary>
        /// Keeps a line-voltage item's name in the form FriendlyName + " &lt;Uab|Ubc|Uca&gt;
        /// &lt;n&gt;СШ" and reacts both to the voltage choice and to the section number. fn is the
        /// name before the change and t the name to write. Every test reads fn and every branch
        /// writes t, and NameText is assigned once at the end.
        /// </summary>
        private static void TriggerLineVoltageAndSectionNumber(FormulaItem fi, InputValueField f)
        {
            var fn = fi.NameText;
            var t = fn;

            // If the old name lacks either a line-voltage tag or a section digit, t falls back to
            // the default "Uab" on section 1. The branches below can still overwrite t, but they
            // decide only from what fn already holds.
            if (!((fn.Contains("Uab") || fn.Contains("Ubc") || fn.Contains("Uca")) &&
                  (fn.Contains("1") || fn.Contains("2") || fn.Contains("3"))))
            {
                t = fi.Formula.FriendlyName + " Uab 1СШ";
            }
            // A new voltage keeps the section found in the old name. The three tests are not
            // exclusive, so the last digit that fn contains wins: a name holding both "1" and "3"
            // ends up on section 3. Digits anywhere in fn count, including any inside
            // FriendlyName.
            if (f.Text == "Uab" || f.Text == "Ubc" || f.Text == "Uca")
            {
                if (fn.Contains("1")) t = fi.Formula.FriendlyName + " " + f.Text + " 1СШ";
                if (fn.Contains("2")) t = fi.Formula.FriendlyName + " " + f.Text + " 2СШ";
                if (fn.Contains("3")) t = fi.Formula.FriendlyName + " " + f.Text + " 3СШ";
            }
            else if (f.Text == "1" || f.Text == "2" || f.Text == "3")
            {
                // A section change applies only when the text matches the selected list entry, as
                // in TriggerSectionNumberG1. The voltage tag found in the old name is kept, the
                // later groups are retagged and their channel pickers are cleared.
                if (string.Compare(f.SelectedItem as string, f.Text) == 0)
                {
                    if (fn.Contains("Uab")) t = fi.Formula.FriendlyName + " Uab " + f.Text + "СШ";
                    if (fn.Contains("Ubc")) t = fi.Formula.FriendlyName + " Ubc " + f.Text + "СШ";
                    if (fn.Contains("Uca")) t = fi.Formula.FriendlyName + " Uca " + f.Text + "СШ";
                    for (var i = 1; i < fi.InputGroups.Length; i++)
                    {
                        var g = fi.InputGroups[i];
                        g.TagString = f.Text;
                        if (g.InputFields.Any(x => x.IsChartListVisible))
                            g.Clear(f.ApplyingCurrentValue);
                    }
                }
            }
            fi.NameText = t;
        }

        /// <summary>
        /// Resistance counterpart of TriggerLineVoltageAndSectionNumber. Names take the form
        /// FriendlyName + " &lt;type&gt; &lt;n&gt;СШ", with "Zab" on section 1 as the default, and
        /// the same rules decide which digit wins.
        /// </summary>
        private static void TriggerResistanceAndSectionNumber(FormulaItem fi, InputValueField f)
        {
            var fn = fi.NameText;
            var t = fn;

            if (!(VerificationTriggerResistance(fn) && (fn.Contains("1") || fn.Contains("2") || fn.Contains("3"))))
            {
                t = fi.Formula.FriendlyName + " Zab 1СШ";
            }
            if (VerificationTriggerResistance(f.Text))
            {
                if (fn.Contains("1")) t = fi.Formula.FriendlyName + " " + f.Text + " 1СШ";
                if (fn.Contains("2")) t = fi.Formula.FriendlyName + " " + f.Text + " 2СШ";
                if (fn.Contains("3")) t = fi.Formula.FriendlyName + " " + f.Text + " 3СШ";
            }
            else if (f.Text == "1" || f.Text == "2" || f.Text == "3")
            {
                if (string.Compare(f.SelectedItem as string, f.Text) == 0)
                {
                    // Each type is searched with a trailing space, so "Za " does not hit a name
                    // holding "Zab 1СШ". Names built by this method always put a space between the
                    // type and the section, so the spaced forms are found. If more than one still
                    // matches, the last assignment wins.
                    if (fn.Contains("Zab ")) t = fi.Formula.FriendlyName + " Zab " + f.Text + "СШ";
                    if (fn.Contains("Zbc ")) t = fi.Formula.FriendlyName + " Zbc " + f.Text + "СШ";
                    if (fn.Contains("Zca ")) t = fi.Formula.FriendlyName + " Zca " + f.Text + "СШ";
                    if (fn.Contains("Z1 ")) t = fi.Formula.FriendlyName + " Z1 " + f.Text + "СШ";
                    if (fn.Contains("Z2 ")) t = fi.Formula.FriendlyName + " Z2 " + f.Text + "СШ";
                    if (fn.Contains("Z0 физ. ")) t = fi.Formula.FriendlyName + " Z0 физ. " + f.Text + "СШ";
                    if (fn.Contains("Z0 рач. ")) t = fi.Formula.FriendlyName + " Z0 рач. " + f.Text + "СШ";
                    if (fn.Contains("Za ")) t = fi.Formula.FriendlyName + " Za " + f.Text + "СШ";
                    if (fn.Contains("Zb ")) t = fi.Formula.FriendlyName + " Zb " + f.Text + "СШ";
                    if (fn.Contains("Zc ")) t = fi.Formula.FriendlyName + " Zc " + f.Text + "СШ";
                    if (fn.Contains("Z польз. ")) t = fi.Formula.FriendlyName + " Z польз. " + f.Text + "СШ";
                    for (var i = 1; i < fi.InputGroups.Length; i++)
                    {
                        var g = fi.InputGroups[i];
                        g.TagString = f.Text;
                        if (g.InputFields.Any(x => x.IsChartListVisible))
                            g.Clear(f.ApplyingCurrentValue);
                    }
                }
            }
            fi.NameText = t;
        }

        /// <summary>
        /// True when the trimmed text contains any resistance type label. These are substring
        /// tests, so "Za" is also found inside "Zab", and a full name such as "Zab 2СШ" passes just
        /// as the bare label does. Null or blank input gives false.
        /// </summary>
        private static bool VerificationTriggerResistance(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return false;

            str = str.Trim();

            if (str.Contains("Zab") || str.Contains("Zbc") || str.Contains("Zca") ||
                str.Contains("Z1") || str.Contains("Z2") || str.Contains("Z0 физ.") ||
                str.Contains("Z0 рач.") || str.Contains("Za") || str.Contains("Zb") ||
                str.Contains("Zc") || str.Contains("Z польз."))
                return true;

            return false;
        }

        /// <summary>
        /// Names a PDR phase item as FriendlyName + " &lt;A/BC|B/CA|C/AB&gt; &lt;n&gt;СШ" under the
        /// same default and last-match rules as the line-voltage trigger. Its section branch only
        /// renames: it neither retags nor clears the other groups.
        /// </summary>
        private static void TriggerPhasePDRAndSectionNumber(FormulaItem fi, InputValueField f)
        {
            var fn = fi.NameText;
            var t = fn;

            if (!((fn.Contains("A/BC") || fn.Contains("B/CA") || fn.Contains("C/AB")) &&
                  (fn.Contains("1") || fn.Contains("2") || fn.Contains("3"))))
            {
                t = fi.Formula.FriendlyName + " A/BC 1СШ";
            }
            if (f.Text == "A/BC" || f.Text == "B/CA" || f.Text == "C/AB")
            {
                if (fn.Contains("1")) t = fi.Formula.FriendlyName + " " + f.Text + " 1СШ";
                if (fn.Contains("2")) t = fi.Formula.FriendlyName + " " + f.Text + " 2СШ";
                if (fn.Contains("3")) t = fi.Formula.FriendlyName + " " + f.Text + " 3СШ";
            }
            else if (f.Text == "1" || f.Text == "2" || f.Text == "3")
            {
                if (string.Compare(f.SelectedItem as string, f.Text) == 0)
                {
                    if (fn.Contains("A/BC")) t = fi.Formula.FriendlyName + " A/BC " + f.Text + "СШ";
                    if (fn.Contains("B/CA")) t = fi.Formula.FriendlyName + " B/CA " + f.Text + "СШ";
                    if (fn.Contains("C/AB")) t = fi.Formula.FriendlyName + " C/AB " + f.Text + "СШ";
                }
            }
            fi.NameText = t;
        }

        /// <summary>
        /// Names the harmonic-aware power items as FriendlyName + " &lt;h&gt;гарм. &lt;n&gt;СШ",
        /// with "1гарм. 1СШ" as the default. The harmonic field and the section field both offer
        /// "1" and "2", so the text alone cannot tell which one changed. FriendlyLabel decides
        /// instead: "№" marks the harmonic and "Секция шин" the section.
        /// </summary>
        private static void TriggerSectionNumberAndHarmonic(FormulaItem fi, InputValueField f)
        {
            var fn = fi.NameText;
            var t = fn;

            if (!((fn.Contains("1гарм.") || fn.Contains("2гарм.")) &&
                  (fn.Contains("1СШ") || fn.Contains("2СШ") || fn.Contains("3СШ"))))
            {
                t = fi.Formula.FriendlyName + " 1гарм. 1СШ";
            }
            // On a harmonic change the section is taken from the whole "<n>СШ" token in the old
            // name, so the "1" inside "1гарм." is never read as a section. No SelectedItem match
            // is required here. Example: "<F> 1гарм. 2СШ" with harmonic "2" becomes "<F> 2гарм.
            // 2СШ".
            if ((f.Text == "1" || f.Text == "2") && f.FriendlyLabel == "№")
            {
                if (fn.Contains("1СШ")) t = fi.Formula.FriendlyName + " " + f.Text + "гарм. 1СШ";
                if (fn.Contains("2СШ")) t = fi.Formula.FriendlyName + " " + f.Text + "гарм. 2СШ";
                if (fn.Contains("3СШ")) t = fi.Formula.FriendlyName + " " + f.Text + "гарм. 3СШ";
            }
            else if (f.Text == "1" || f.Text == "2" || f.Text == "3")
            {
                // Only the field labelled "Секция шин", with text matching its selected entry,
                // gets through. The harmonic tag in the old name is kept, the later groups are
                // retagged and their pickers are cleared. A "3" typed into the harmonic field
                // fails the label test and leaves t as set above.
                if (f.FriendlyLabel == "Секция шин" && string.Compare(f.SelectedItem as string, f.Text) == 0)
                {
                    if (fn.Contains("1гарм.")) t = fi.Formula.FriendlyName + " 1гарм. " + f.Text + "СШ";
                    if (fn.Contains("2гарм.")) t = fi.Formula.FriendlyName + " 2гарм. " + f.Text + "СШ";
                    for (var i = 1; i < fi.InputGroups.Length; i++)
                    {
                        var g = fi.InputGroups[i];
                        g.TagString = f.Text;
                        if (g.InputFields.Any(x => x.IsChartListVisible))
                            g.Clear(f.ApplyingCurrentValue);
                    }
                }
            }
            fi.NameText = t;
        }

        /// <summary>
        /// Names single-signal items after the chosen channel as FriendlyName + " (" + channel text
        /// + ")". It fires on the signal picker itself, so an empty choice gives FriendlyName
        /// followed by " ()".
        /// </summary>
        private static void TriggerSignal(FormulaItem fi, InputValueField f)
        {
            fi.NameText = fi.Formula.FriendlyName + " (" + f.Text + ")";
        }

        /// <summary>
        /// Maps the two choices of mTwoSignalsAngleValue to fixed name suffixes. Any other text,
        /// including an empty one, leaves just FriendlyName. The comparison uses the same strings
        /// given to that field's NameGroup entries, so renaming an entry requires the same change
        /// here.
        /// </summary>
        private static void TriggerTwoSignalsAngle(FormulaItem fi, InputValueField f)
        {
            if (f.Text == "Напряжениями прямой последовательности")
            {
                fi.NameText = fi.Formula.FriendlyName + " ( U1_1СШ^U1_2СШ )";
            }
            else if (f.Text == "Произвольными векторами")
            {
                fi.NameText = fi.Formula.FriendlyName + " ( X1^X2 )";
            }
            else
            {
                fi.NameText = fi.Formula.FriendlyName;
            }
        }

        /// <summary>
        /// PDR items rename on a section change without the SelectedItem test and without retagging
        /// the later groups. Non-integer text is still ignored inside TriggerSectionNumberCommon.
        /// </summary>
        private static void TriggerSectionNumberPDR(FormulaItem fi, InputValueField f)
        {
            TriggerSectionNumberCommon(fi, f.Text);
        }

        /// <summary>
        /// Any nonzero real part counts as checked, and the imaginary part is not looked at. It is
        /// installed as GetUsePointValues only on items that open with gSectionNumberUsinusGroup.
        /// </summary>
        private static bool GetShowLikeSinWave(FormulaItem fi)
        {
            return fi.InputGroups[0].InputFields[1].FloatValue.Real != 0;
        }

        #endregion VALUE

        #region Constructors

        /// <summary>
        /// Создаёт модель вычисляемых сигналов
        /// </summary>
        /// <param name="fvm">Модель файла с сигналами</param>
        /// <param name="userFormulaList">Список пользовательских формул</param>
        public CalculatedSignalModel(FileViewModel fvm, List<UserFormulaData> userFormulaList = null)
        {
            // The file model is kept for the whole life of this object. Channel-picking fields are
            // built with it and one of the FILTER predicates. Several formulas read PointCount,
            // CountPointPeriod, CoefficientDFT or Frequency from its Data right here in the
            // constructor, so those inputs are taken when the model is built.
            mFileViewModel = fvm;
            mUserFormulaList = userFormulaList;
            #region 1.Семейство входов

            //signal
            var inputSignalInitialize = new[]
            {
                new InputValueField(CalculatedSignalFormula.XKey, mFileViewModel, FILTER_ANALOG)
                {
                    FriendlyLabel = "Сигнал"
                }
            };

            //signals 1 and 2
            var inputTwoSignalsInitialize = new[]
            {
                new InputValueField("1.X", mFileViewModel, FILTER_ANALOG)
                {
                    FriendlyLabel = "Сигнал 1"
                },
                new InputValueField("2.X", mFileViewModel, FILTER_ANALOG)
                {
                    FriendlyLabel = "Сигнал 2"
                }
            };

            //Two signals
            var inputUIInitialize = new[]
            {
                new InputValueField("U", mFileViewModel, FILTER_ANALOG)
                {
                    FriendlyLabel = "U"
                },
                new InputValueField("I", mFileViewModel, FILTER_ANALOG)
                {
                    FriendlyLabel = "I"
                }
            };

            //Voltage
            var inputUInitialize = new[]
            {
                new InputValueField("Ua", mFileViewModel, FILTER_U),
                new InputValueField("Ub", mFileViewModel, FILTER_U),
                new InputValueField("Uc", mFileViewModel, FILTER_U)
            };

            //Current
            var inputIInitialize = new[]
            {
                new InputValueField("Ia", mFileViewModel, FILTER_I),
                new InputValueField("Ib", mFileViewModel, FILTER_I),
                new InputValueField("Ic", mFileViewModel, FILTER_I)
            };

            //Ua Ub Uc of section 1
            var inputUSection1Initialize = new[]
            {
                new InputValueField("Ua", mFileViewModel, FILTER_U),
                new InputValueField("Ub", mFileViewModel, FILTER_U),
                new InputValueField("Uc", mFileViewModel, FILTER_U)
            };

            //Ua Ub Uc of section 2
            var inputUSection2Initialize = new[]
            {
                new InputValueField("Ua", mFileViewModel, FILTER_U),
                new InputValueField("Ub", mFileViewModel, FILTER_U),
                new InputValueField("Uc", mFileViewModel, FILTER_U)
            };

            //Ia Ic
            var inputIAC2Initialize = new[]
            {
                new InputValueField("Ia", mFileViewModel, FILTER_I),
                new InputValueField("Ic", mFileViewModel, FILTER_I)
            };

            //Ix1 Ix2
            var inputI12Initialize = new[]
            {
                new InputValueField("Ix1", mFileViewModel, FILTER_I),
                new InputValueField("Ix2", mFileViewModel, FILTER_I)
            };

            //Phase current
            var inputIPhaseInitialize = new[]
            {
                new InputValueField("I", mFileViewModel, FILTER_I)
            };

            //Phase voltage
            var inputUPhaseInitialize = new[]
            {
                new InputValueField("U", mFileViewModel, FILTER_U)
            };

            //Three times zero sequence voltage and current
            var inputZeroSequenceInitialize = new[]
            {
                new InputValueField("3U0", mFileViewModel, FILTER_U),
                new InputValueField("3I0", mFileViewModel, FILTER_I)
            };

            // The numeric parameter fields are built with a null file model and IsNumeric set. kп
            // defaults to 0.1 and uses the invariant culture, so a decimal point is expected
            // whatever the system locale.
            var inputKFMInitialize = new InputValueField(CalculatedSignalFormula.kpKey, null)
            {
                CultureInformation = mCultureInformation,
                IsNumeric = true,
                DefaultFloatValue = new Complex(0.1, 0),
                FriendlyLabel = "kп"
            };

            // Takes its culture from the kп field, which already holds mCultureInformation, so
            // both PDR parameters parse the same way. The angle defaults to zero.
            var inputFmInitialize = new InputValueField(CalculatedSignalFormula.dFiKey, null)
            {
                CultureInformation = inputKFMInitialize.CultureInformation,
                IsNumeric = true,
                DefaultFloatValue = Complex.Zero,
                FriendlyLabel = "Fмч (град.)"
            };

            // L defaults to 5, in ms per its label. It appears both in gAngleSignalsValueGroup and
            // in the smaller gAngleSignalsValueAngleGroup, so the angle item and the averaging
            // item share the one instance.
            var inputLInitialize = new InputValueField(CalculatedSignalFormula.LKey, null)
            {
                LabelWidth = 100,
                IsNumeric = true,
                DefaultFloatValue = new Complex(5, 0),
                FriendlyLabel = "L (мс)"
            };

            // Kкоррект defaults to 0.001 and sits only in gAngleSignalsValueGroup, so only the
            // angle item shows it.
            var inputK1Initialize = new InputValueField(AngleSignalFormula.KcorrKey, null)
            {
                LabelWidth = 100,
                IsNumeric = true,
                DefaultFloatValue = new Complex(0.001, 0),
                FriendlyLabel = "Kкоррект"
            };

            // The formula editor text is kept as a field so that AddSymbolFunction can append to
            // it. AddSignal and EditSelectedItem reach the same object as field 0 of the user
            // node's group. Its tooltip starts the help text that inputVarHelpLF shows below.
            mFormulaString = new InputValueField("F", null)
            {
                FriendlyLabel = "Формула:",
                LabelWidth = 120,
                ToolTipString = "Операции: +, -, *, /" +
                                "\n" +
                                "\nФункции:"
            };

            // The unit box offers four units, and AllowCustomValue lets any other text through.
            // AddSignal reads it as field 1 of the user node's group, so it must stay second in
            // gFormulaInputGroup.
            var inputQuantity = new InputValueField("Q", null)
            {
                FriendlyLabel = "Единица измерения:",
                LabelWidth = mFormulaString.LabelWidth,
                ValueList = new object[] { "В", "А", "Вт", "ВА" },
                AllowCustomValue = true
            };

            // A read-only help line whose text is taken from the formula field's tooltip when it
            // is built. It uses the formula label width so that it lines up with the editor.
            var inputVarHelpLF = new InputValueField("H", null)
            {
                FriendlyLabel = "",
                LabelWidth = mFormulaString.LabelWidth,
                Text = mFormulaString.ToolTipString,
                IsReadOnly = true
            };

            // One section field shared by gSectionNumberGroup, gSectionNumberUsinusGroup, every
            // section trigger list and each user formula item. Its values are plain strings "1" to
            // "3", which lets the SelectedItem-as-string test in the triggers succeed; a NameGroup
            // entry would fail that cast.
            mSectionNumber = new InputValueField(CalculatedSignalFormula.SectionNumberKey, null)
            {
                CultureInformation = mCultureInformation,
                FriendlyLabel = "Секция шин",
                LabelWidth = 70.0,
                ValueList = new object[] { "1", "2", "3" }
            };

            // The same mUseValue instance sits in gUsedValueGroup, gAngleSignalsValueGroup and
            // gAngleSignalsValueAngleGroup. A choice made while the derivative, averaging or angle
            // item is selected is therefore the value all three hold.
            mUseValue = new InputValueField(CalculatedSignalFormula.UseValueKey, null)
            {
                CultureInformation = mCultureInformation,
                FriendlyLabel = "X",
                LabelWidth = 100.0,
                ValueList = new object[]
                {
                    new NameGroup("Мгновенное значение", 1),
                    new NameGroup("Амплитуда 1-ой гармоники", 2),
                    new NameGroup("Угол 1-ой гармоники", 3)
                }
            };

            // The third number of each entry, 1 or 2, matches the numbers on
            // formulaTwoSignalsAngle's groups: both section voltage groups carry 1 and the
            // two-signal group carries 2. The entry texts are also the strings
            // TriggerTwoSignalsAngle compares against.
            mTwoSignalsAngleValue = new InputValueField("TwoSignalsAngleValue", null)
            {
                CultureInformation = mCultureInformation,
                FriendlyLabel = "Угол между",
                LabelWidth = 70.0,
                ValueList = new object[]
                {
                    new NameGroup("Напряжениями прямой последовательности", 1, 1),
                    new NameGroup("Произвольными векторами", 2, 2)
                }
            };

            // The third numbers 1 and 2 match formulaAngleSequence's groups: the phase voltages
            // carry 1 and the single signal carries 2.
            mAngleSignalsValue = new InputValueField(AngleSignalFormula.AngleSignalsValueKey, null)
            {
                CultureInformation = mCultureInformation,
                FriendlyLabel = "Угол наклона для",
                LabelWidth = 100.0,
                ValueList = new object[]
                {
                    new NameGroup("Напряжения прямой последовательности (Фазные напряжения)", 1, 1),
                    new NameGroup("Произвольного вектора (Сигнал)", 2, 2)
                }
            };

            // Harmonic choice for the four harmonic-aware power items. Its label "№" is what
            // TriggerSectionNumberAndHarmonic uses to tell it from the section field, since both
            // lists contain "1" and "2".
            mHarmonicNumber = new InputValueField(CalculatedSignalFormula.HarmonicNumberKey, null)
            {
                CultureInformation = mCultureInformation,
                FriendlyLabel = "№",
                LabelWidth = 70.0,
                ValueList = new object[]
                {
                    "1",
                    "2"
                }
            };

            // The second NameGroup number is the ElectricPhase value cast to int, and every entry
            // carries 1 as its third number. TriggerLineVoltageAndSectionNumber tests the field
            // text against "Uab", "Ubc" and "Uca", so these labels and those tests must change
            // together.
            mLineVoltageName = new InputValueField(LineVoltageFormula.PhaseLineVoltageKey, null)
            {
                CultureInformation = mCultureInformation,
                FriendlyLabel = "Напряжение",
                LabelWidth = 70.0,
                ValueList = new object[]
                {
                    new NameGroup("Uab", (int)ElectricPhase.PHASE_A_B, 1),
                    new NameGroup("Ubc", (int)ElectricPhase.PHASE_B_C, 1),
                    new NameGroup("Uca", (int)ElectricPhase.PHASE_C_A, 1)
                }
            };

            // The entry texts must match the "A/BC", "B/CA" and "C/AB" tests in
            // TriggerPhasePDRAndSectionNumber, which names the item from them.
            mPhasePowerPDR = new InputValueField(PDR_PhaseFormula.PhasePDRKey, null)
            {
                CultureInformation = mCultureInformation,
                FriendlyLabel = "Фаза",
                LabelWidth = 70.0,
                ValueList = new object[]
                {
                    new NameGroup("A/BC", 1, 1),
                    new NameGroup("B/CA", 2, 1),
                    new NameGroup("C/AB", 3, 1)
                }
            };

            mResistanceName = new InputValueField(ResistanceFormula.ResistanceNameKey, null)
            {
                CultureInformation = mCultureInformation,
                FriendlyLabel = "Сопротивление",
                LabelWidth = 100.0,
                ValueList = new object[]
                {
                    new NameGroup("Zab", 1, 1),
                    new NameGroup("Zbc", 2, 1),
                    new NameGroup("Zca", 3, 1),
                    new NameGroup("Z1", 4, 1),
                    new NameGroup("Z2", 5, 1),
                    new NameGroup("Z0 физ.", 6, 2),
                    new NameGroup("Z0 рач.", 7, 1),
                    new NameGroup("Za", 8, 1),
                    new NameGroup("Zb", 9, 1),
                    new NameGroup("Zc", 10, 1),
                    new NameGroup("Z польз.", 11, 3)
                }
            };

            // A ValueField template rather than an input field: each current group below wraps it
            // in a new InputValueField of its own. The third numbers 1 and 2 match the numbered
            // groups of formulaRealCurrent and formulaAllegedCurrent, 1 for Ia, Ib, Ic and 2 for
            // the single phase current.
            var inputCurrentSymmetric = new ValueField("SectionCurrent", null)
            {
                CultureInformation = mCultureInformation,
                FriendlyLabel = "Ток",
                LabelWidth = 70.0,
                ValueList = new object[]
                {
                    new NameGroup("Ток прямой последовательности", 2, 1),
                    new NameGroup("Ток обратной последовательности", 1, 1),
                    new NameGroup("Фазный ток", 3, 2)
                }
            };

            // Voltage counterpart of the current template. Its third numbers match
            // formulaRealVoltage and formulaAllegedVoltage, 1 for Ua, Ub, Uc and 2 for the single
            // phase voltage.
            var inputVoltageSymmetric = new ValueField("SectionVoltage", null)
            {
                CultureInformation = mCultureInformation,
                FriendlyLabel = "Напряжение",
                LabelWidth = 70.0,
                ValueList = new object[]
                {
                    new NameGroup("Напряжение прямой последовательности", 2, 1),
                    new NameGroup("Напряжение обратной последовательности", 1, 1),
                    new NameGroup("Фазное напряжение", 3, 2)
                }
            };

            // This shares the section field's label width so the two line up in one group. GetShowLikeSinWave
            // reads it as the second field of that group.
            var inputShowLikeSinWave = new InputValueField("SinWave", null)
            {
                FriendlyLabel = "",
                CheckBoxText = "В виде синусоиды",
                LabelWidth = mSectionNumber.LabelWidth
            };

            #endregion VALUE

            #region 2.Формулы

            // Every function button below has the same label width, button width and left
            // alignment, and calls AddSymbolFunction. That method appends the button field's Label
            // followed by "()" to the formula text; the longer descriptive Text is not inserted.
            var formulaABS = new InputValueField("ABS", null)
            {
                FriendlyLabel = "",
                LabelWidth = 120.0,
                Text = "ABS - абсолютная величина",
                ButtonAction = AddSymbolFunction,
                ButtonWidth = 330,
                ShowButton = true,
                ButtonHorizontalContentAlignment = HorizontalAlignment.Left
            };

            var formulaACOS = new InputValueField("ACOS", null)
            {
                FriendlyLabel = "",
                LabelWidth = 120.0,
                Text = "ACOS - арккосинус",
                ButtonAction = AddSymbolFunction,
                ButtonWidth = 330,
                ShowButton = true,
                ButtonHorizontalContentAlignment = HorizontalAlignment.Left
            };

            var formulaASIN = new InputValueField("ASIN", null)
            {
                FriendlyLabel = "",
                LabelWidth = 120.0,
                Text = "ASIN - арксинус",
                ButtonAction = AddSymbolFunction,
                ButtonWidth = 330,
                ShowButton = true,
                ButtonHorizontalContentAlignment = HorizontalAlignment.Left
            };

            var formulaATAN = new InputValueField("ATAN", null)
            {
                FriendlyLabel = "",
                LabelWidth = 120.0,
                Text = "ATAN - арктангенс",
                ButtonAction = AddSymbolFunction,
                ButtonWidth = 330,
                ShowButton = true,
                ButtonHorizontalContentAlignment = HorizontalAlignment.Left
            };

            var formulaCOS = new InputValueField("COS", null)
            {
                FriendlyLabel = "",
                LabelWidth = 120.0,
                Text = "COS - косинус",
                ButtonAction = AddSymbolFunction,
                ButtonWidth = 330,
                ShowButton = true,
                ButtonHorizontalContentAlignment = HorizontalAlignment.Left
            };

            var formulaEXP = new InputValueField("EXP", null)
            {
                FriendlyLabel = "",
                LabelWidth = 120.0,
                Text = "EXP - экспонента",
                ButtonAction = AddSymbolFunction,
                ButtonWidth = 330,
                ShowButton = true,
                ButtonHorizontalContentAlignment = HorizontalAlignment.Left
            };

            var formulaLN = new InputValueField("LN", null)
            {
                FriendlyLabel = "",
                LabelWidth = 120.0,
                Text = "LN - натуральный логарифм",
                ButtonAction = AddSymbolFunction,
                ButtonWidth = 330,
                ShowButton = true,
                ButtonHorizontalContentAlignment = HorizontalAlignment.Left
            };

            var formulaPI = new InputValueField("PI", null)
            {
                FriendlyLabel = "",
                LabelWidth = 120.0,
                Text = "PI - число π",
                ButtonAction = AddSymbolFunction,
                ButtonWidth = 330,
                ShowButton = true,
                ButtonHorizontalContentAlignment = HorizontalAlignment.Left
            };

            var formulaPOW = new InputValueField("POWER", null)
            {
                FriendlyLabel = "",
                LabelWidth = 120.0,
                Text = "POWER - степень",
                ButtonAction = AddSymbolFunction,
                ButtonWidth = 330,
                ShowButton = true,
                ButtonHorizontalContentAlignment = HorizontalAlignment.Left
            };

            var formulaSIN = new InputValueField("SIN", null)
            {
                FriendlyLabel = "",
                LabelWidth = 120.0,
                Text = "SIN - синус",
                ButtonAction = AddSymbolFunction,
                ButtonWidth = 330,
                ShowButton = true,
                ButtonHorizontalContentAlignment = HorizontalAlignment.Left
            };

            var formulaTAN = new InputValueField("TAN", null)
            {
                FriendlyLabel = "",
                LabelWidth = 120.0,
                Text = "TAN - тангенс",
                ButtonAction = AddSymbolFunction,
                ButtonWidth = 330,
                ShowButton = true,
                ButtonHorizontalContentAlignment = HorizontalAlignment.Left
            };

            var formulaANGLE = new InputValueField("ANGLE", null)
            {
                FriendlyLabel = "",
                LabelWidth = 120.0,
                Text = "ANGLE - угол между двумя комплексными числами",
                ButtonAction = AddSymbolFunction,
                ButtonWidth = 330,
                ShowButton = true,
                ButtonHorizontalContentAlignment = HorizontalAlignment.Left
            };

            var formulaCMP = new InputValueField("CMP", null)
            {
                FriendlyLabel = "",
                LabelWidth = 120.0,
                Text = "CMP - конвертация в комплексное число",
                ButtonAction = AddSymbolFunction,
                ButtonWidth = 330,
                ShowButton = true,
                ButtonHorizontalContentAlignment = HorizontalAlignment.Left
            };

            var formulaRE = new InputValueField("RE", null)
            {
                FriendlyLabel = "",
                LabelWidth = 120.0,
                Text = "RE - выделение действительной части комплексного числа",
                ButtonAction = AddSymbolFunction,
                ButtonWidth = 330,
                ShowButton = true,
                ButtonHorizontalContentAlignment = HorizontalAlignment.Left
            };

            var formulaIM = new InputValueField("IM", null)
            {
                FriendlyLabel = "",
                LabelWidth = 120.0,
                Text = "IM - выделение мнимой части комплексного числа",
                ButtonAction = AddSymbolFunction,
                ButtonWidth = 330,
                ShowButton = true,
                ButtonHorizontalContentAlignment = HorizontalAlignment.Left
            };

            var formulaMOD = new InputValueField("MOD", null)
            {
                FriendlyLabel = "",
                LabelWidth = 120.0,
                Text = "MOD - выделение модуля комплексного числа",
                ButtonAction = AddSymbolFunction,
                ButtonWidth = 330,
                ShowButton = true,
                ButtonHorizontalContentAlignment = HorizontalAlignment.Left
            };

            var formulaARG = new InputValueField("ARG", null)
            {
                FriendlyLabel = "",
                LabelWidth = 120.0,
                Text = "ARG - выделение угла комплексного числа в радианах",
                ButtonAction = AddSymbolFunction,
                ButtonWidth = 330,
                ShowButton = true,
                ButtonHorizontalContentAlignment = HorizontalAlignment.Left
            };

            var formulaARGDEG = new InputValueField("ARGDEG", null)
            {
                FriendlyLabel = "",
                LabelWidth = 120.0,
                Text = "ARGDEG - выделение угла комплексного числа в градусах",
                ButtonAction = AddSymbolFunction,
                ButtonWidth = 330,
                ShowButton = true,
                ButtonHorizontalContentAlignment = HorizontalAlignment.Left
            };

            var formulaSPRG = new InputValueField("SPRG", null)
            {
                FriendlyLabel = "",
                LabelWidth = 120.0,
                Text = "SPRG - сопряженное значение комплекса",
                ButtonAction = AddSymbolFunction,
                ButtonWidth = 330,
                ShowButton = true,
                ButtonHorizontalContentAlignment = HorizontalAlignment.Left
            };

            var formulaMGN = new InputValueField("MGN", null)
            {
                FriendlyLabel = "",
                LabelWidth = 120.0,
                Text = "MGN - операции над сигналом в мгновенных значениях",
                ButtonAction = AddSymbolFunction,
                ButtonWidth = 330,
                ShowButton = true,
                ButtonHorizontalContentAlignment = HorizontalAlignment.Left
            };

            #endregion 2.Формулы

            //Список групп входных значений
            gSectionNumberGroup = new ValueGroup("Основные параметры", new[]
            {
                mSectionNumber
            });

            // gSectionNumberGroup and gHarmonicNumberGroup are kept as fields. gSectionNumberGroup
            // is reused by AddUserFormulaSignal as the first group of every compiled user formula,
            // while gHarmonicNumberGroup is used only here.
            gHarmonicNumberGroup = new ValueGroup("Используемая гармоника", new[]
            {
                mHarmonicNumber
            });

            #region 3.Для каждой расчетной формулы своя группа входов и формула

            // gCurrentSymmetricGroup and gCurrentPhaseGroup are built the same way from the same
            // template, and the two voltage groups likewise. The real-part items use the Symmetric
            // groups and the alleged-part items use the Phase groups.
            var gCurrentSymmetricGroup = new ValueGroup("Токи", new[]
            {
                new InputValueField(inputCurrentSymmetric)
            }, "i");

            var gCurrentPhaseGroup = new ValueGroup("Токи", new[]
            {
                new InputValueField(inputCurrentSymmetric)
            }, "i");

            var gVoltageSymmetricGroup = new ValueGroup("Напряжения", new[]
            {
                new InputValueField(inputVoltageSymmetric)
            }, "i");

            var gVoltagePhaseGroup = new ValueGroup("Напряжения", new[]
            {
                new InputValueField(inputVoltageSymmetric)
            }, "i");

            // The checkbox must stay second, since GetShowLikeSinWave reads it by index 1.
            var gSectionNumberUsinusGroup = new ValueGroup("Основные параметры", new[]
            {
                mSectionNumber,
                inputShowLikeSinWave
            });

            var gLineVoltageNameGroup = new ValueGroup("Линейные напряжения", new[]
            {
                mLineVoltageName
            });

            var gFiPowerPDRGroup = new ValueGroup("Фаза РНМ", new[]
            {
                mPhasePowerPDR
            });

            var gUsedValueGroup = new ValueGroup("Используемая величина", new[]
            {
                mUseValue
            });

            var gTwoSignalsAngleValueGroup = new ValueGroup("Настройки расчёта", new[]
            {
                mTwoSignalsAngleValue
            });

            // Full angle settings: the target choice, mUseValue, L and Kкоррект. mUseValue and L
            // are the same instances found in the smaller group below.
            var gAngleSignalsValueGroup = new ValueGroup("Настройки расчёта", new[]
            {
                mAngleSignalsValue,
                mUseValue,
                inputLInitialize,
                inputK1Initialize
            });

            var gAngleSignalsValueAngleGroup = new ValueGroup("Настройки расчёта", new[]
            {
                mUseValue,
                inputLInitialize
            });

            var gResistanceNameGroup = new ValueGroup("Тип сопротивления", new[]
            {
                mResistanceName
            });

            var gSignalGroup = new ValueGroup("Сигнал", inputSignalInitialize);

            var gTwoSignalsGroup = new ValueGroup("Сигналы", inputTwoSignalsInitialize);

            var gUIGroup = new ValueGroup("Произвольные сигналы", inputUIInitialize);

            var gIABCCurrentGroup = new ValueGroup("Фазные токи", inputIInitialize);

            var gIACCurrentGroup = new ValueGroup("Фазные токи", inputIAC2Initialize);

            var gI12CurrentGroup = new ValueGroup("Фазные токи", inputI12Initialize);

            var gIPhaseCurrentGroup = new ValueGroup("Фазный ток", inputIPhaseInitialize);

            var gUABCVoltageGroup = new ValueGroup("Фазные напряжения", inputUInitialize);

            // These two groups start with tags "1" and "2". Every item that holds both of them
            // uses a trigger that does not retag groups, namely the PDR triggers and
            // TriggerTwoSignalsAngle, so these tags stay as built.
            var gUABCSection1VoltageGroup = new ValueGroup("Фазные напряжения СШ1", inputUSection1Initialize, "1");

            var gUABCSection2VoltageGroup = new ValueGroup("Фазные напряжения СШ2", inputUSection2Initialize, "2");

            var gUPhaseVoltageGroup = new ValueGroup("Фазное напряжение", inputUPhaseInitialize);

            var g3I0UGroup = new ValueGroup("Физические сигналы нулевой последовательности", inputZeroSequenceInitialize);

            var gKFLGroup = new ValueGroup("Параметры", new[]
            {
                inputKFMInitialize,
                inputFmInitialize
            });

            // The order matters: AddSignal and EditSelectedItem reach the formula text as field 0
            // and the unit as field 1 of the user node's only group. The function buttons that
            // follow are skipped by AddSignal's missing-value check because ShowButton is set.
            var gFormulaInputGroup = new ValueGroup("Формула", new[]
            {
                mFormulaString,
                inputQuantity,
                inputVarHelpLF,
                formulaABS,
                formulaACOS,
                formulaASIN,
                formulaATAN,
                formulaCOS,
                formulaEXP,
                formulaLN,
                formulaPI,
                formulaPOW,
                formulaSIN,
                formulaTAN,
                formulaANGLE,
                formulaCMP,
                formulaRE,
                formulaIM,
                formulaMOD,
                formulaARG,
                formulaARGDEG,
                formulaSPRG,
                formulaMGN
            });

            #endregion 3.Для каждой расчетной формулы своя группа входов и формула

            //Для всего остального главная группа расчетных методик содержащая в себе остальные
            mRoot = new FormulaItem(0, null, null, null, null, false, false);

            //пользовательские формулы
            mUserFormulaNode = new FormulaItem(1, "Формула", "ficon", null, new[]
            {
                new InputValueGroup(gFormulaInputGroup)
            }, true, false)
            {
                // The user node is the formula editor, not a calculation: it is built with no
                // Formula, and its single group is the editor. Its Id 1 is the base for user
                // formula item ids, and its action button command wraps AddUserFormulaFromFile.
                NameLabelText = "Название формулы",
                ActionButtonText = "Загрузить формулы из файла...",
                ActionButtonCommand = new InputValueField.ButtonCommandHandler(null, AddUserFormulaFromFile)
            };

            //Расчетные формулы (тоже основная группа)
            var currentNode = new FormulaItem(2, "Расчетные формулы", "calcicon", null, null);

            // Category nodes pass a null formula and null groups, so AddSignal returns at its
            // InputGroups test when one of them is selected.
            var currentNodeCurrent = new FormulaItem(21, "Токи", "iicon", null, null);

            var currentNodeVoltage = new FormulaItem(22, "Напряжения", "uicon", null, null);

            var currentNodePower = new FormulaItem(23, "Мощности", "picon", null, null);

            var currentNodeFrequency = new FormulaItem(25, "Частота", "freqicon", null, null);

            var currentNodeGeneral = new FormulaItem(26, "Общие", "ficon", null, null);

            var currentNodeAngle = new FormulaItem(27, "Углы", "aicon", null, null);

            var currentNodeResistance = new FormulaItem(28, "Сопротивления", "zicon", null, null);

            //собственно расчетные формулы-методики (не группы!)
            var formulaStraightSequentialCurrent = new FormulaItem(212, null, "iicon",
                new PositiveSequenceCurrentFormula(),
                new[]
                {
                    new InputValueGroup(gSectionNumberGroup),
                    new InputValueGroup(gIABCCurrentGroup)
                },
                mFileViewModel.CopySourcePoints,
                mFileViewModel.ExtendedMode)
            {
                // Settings repeated on most built-in items: NameLabelText is what AddSignal
                // reports when the name is blank, and TriggerAction is paired with the fields
                // listed in TriggerInputValueField. Here only mSectionNumber is listed, so the
                // name follows the section through TriggerSectionNumberG1.
                NameLabelText = "Название канала",
                ResetNameTextToName = true,
                TriggerAction = TriggerSectionNumberG1,
                TriggerInputValueField = new[]
                {
                    mSectionNumber
                }
            };

            var formulaReverseSequentialCurrent = new FormulaItem(213, null, "iicon",
                new NegativeSequenceCurrentFormula(),
                new[]
                {
                    new InputValueGroup(gSectionNumberGroup),
                    new InputValueGroup(gIABCCurrentGroup)
                },
                mFileViewModel.CopySourcePoints,
                mFileViewModel.ExtendedMode)
            {
                NameLabelText = "Название канала",
                ResetNameTextToName = true,
                TriggerAction = TriggerSectionNumberG1,
                TriggerInputValueField = new[]
                {
                    mSectionNumber
                }
            };

            var formulaZeroSequentialCurrent = new FormulaItem(214, null, "iicon",
                new ZeroSequenceCurrentFormula(),
                new[]
                {
                    new InputValueGroup(gSectionNumberGroup),
                    new InputValueGroup(gIABCCurrentGroup)
                },
                mFileViewModel.CopySourcePoints,
                mFileViewModel.ExtendedMode)
            {
                NameLabelText = "Название канала",
                ResetNameTextToName = true,
                TriggerAction = TriggerSectionNumberG1,
                TriggerInputValueField = new[]
                {
                    mSectionNumber
                }
            };

            // The real-part and alleged-part items take only PointCount and pass false for both
            // trailing flags instead of CopySourcePoints and ExtendedMode. They have no
            // TriggerAction, so their name does not follow the section. Group 1 holds the
            // selector, and groups 2 and 3 carry the numbers 1 and 2 that match its entries.
            var formulaRealCurrent = new FormulaItem(215, null, "iicon",
                new RealPartCurrentFormula(mFileViewModel.Data.PointCount),
                new[]
                {
                    new InputValueGroup(gSectionNumberGroup),
                    new InputValueGroup(gCurrentSymmetricGroup),
                    new InputValueGroup(gIABCCurrentGroup, 1),
                    new InputValueGroup(gIPhaseCurrentGroup, 2)
                },
                false,
                false)
            {
                NameLabelText = "Название канала",
                ResetNameTextToName = true
            };

            var formulaAllegedCurrent = new FormulaItem(216, null, "iicon",
                new AllegedPartCurrentFormula(mFileViewModel.Data.PointCount),
                new[]
                {
                    new InputValueGroup(gSectionNumberGroup),
                    new InputValueGroup(gCurrentPhaseGroup),
                    new InputValueGroup(gIABCCurrentGroup, 1),
                    new InputValueGroup(gIPhaseCurrentGroup, 2)
                },
                false,
                false)
            {
                NameLabelText = "Название канала",
                ResetNameTextToName = true
            };

            // The phase B and differential items open with gSectionNumberUsinusGroup so that
            // GetShowLikeSinWave can read the sinusoid checkbox. They pick only two current
            // channels each: Ia and Ic here, Ix1 and Ix2 for the differential item.
            var formulaCalculatedPhaseB = new FormulaItem(217, null, "iicon",
                new CalculatedPhaseBCurrentFormula(mFileViewModel.Data.PointCount, mFileViewModel.Data.CountPointPeriod, mFileViewModel.Data.CoefficientDFT),
                new[]
                {
                    new InputValueGroup(gSectionNumberUsinusGroup),
                    new InputValueGroup(gIACCurrentGroup)
                },
                mFileViewModel.CopySourcePoints,
                mFileViewModel.ExtendedMode)
            {
                NameLabelText = "Название канала",
                ResetNameTextToName = true,
                TriggerAction = TriggerSectionNumberG1,
                TriggerInputValueField = new[]
                {
                    mSectionNumber
                },
                GetUsePointValues = GetShowLikeSinWave
            };

            var formulaDifferential = new FormulaItem(218, null, "iicon",
                new DifferentialCurrentFormula(mFileViewModel.Data.PointCount, mFileViewModel.Data.CountPointPeriod, mFileViewModel.Data.CoefficientDFT),
                new[]
                {
                    new InputValueGroup(gSectionNumberUsinusGroup),
                    new InputValueGroup(gI12CurrentGroup)
                },
                mFileViewModel.CopySourcePoints,
                mFileViewModel.ExtendedMode)
            {
                NameLabelText = "Название канала",
                ResetNameTextToName = true,
                TriggerAction = TriggerSectionNumberG1,
                TriggerInputValueField = new[]
                {
                    mSectionNumber
                },
                GetUsePointValues = GetShowLikeSinWave
            };

            var formulaStraightSequentialVoltage = new FormulaItem(231, null, "uicon",
                new PositiveSequenceVoltageFormula(),
                new[]
                {
                    new InputValueGroup(gSectionNumberGroup),
                    new InputValueGroup(gUABCVoltageGroup)
                },
                mFileViewModel.CopySourcePoints,
                mFileViewModel.ExtendedMode)
            {
                NameLabelText = "Название канала",
                ResetNameTextToName = true,
                TriggerAction = TriggerSectionNumberG1,
                TriggerInputValueField = new[]
                {
                    mSectionNumber
                }
            };

            var formulaReverseSequentialVoltage = new FormulaItem(232, null, "uicon",
                new NegativeSequenceVoltageFormula(),
                new[]
                {
                    new InputValueGroup(gSectionNumberGroup),
                    new InputValueGroup(gUABCVoltageGroup)
                },
                mFileViewModel.CopySourcePoints,
                mFileViewModel.ExtendedMode)
            {
                NameLabelText = "Название канала",
                ResetNameTextToName = true,
                TriggerAction = TriggerSectionNumberG1,
                TriggerInputValueField = new[]
                {
                    mSectionNumber
                }
            };

            var formulaZeroSequentialVoltage = new FormulaItem(233, null, "uicon",
                new ZeroSequenceVoltageFormula(),
                new[]
                {
                    new InputValueGroup(gSectionNumberGroup),
                    new InputValueGroup(gUABCVoltageGroup)
                },
                mFileViewModel.CopySourcePoints,
                mFileViewModel.ExtendedMode)
            {
                NameLabelText = "Название канала",
                ResetNameTextToName = true,
                TriggerAction = TriggerSectionNumberG1,
                TriggerInputValueField = new[]
                {
                    mSectionNumber
                }
            };

            var formulaU0Calc = new FormulaItem(234, null, "uicon",
                new ThreeZeroSequenceVoltageFormula(mFileViewModel.Data.PointCount, mFileViewModel.Data.CountPointPeriod, mFileViewModel.Data.CoefficientDFT),
                new[]
                {
                    new InputValueGroup(gSectionNumberUsinusGroup),
                    new InputValueGroup(gUABCVoltageGroup)
                },
                mFileViewModel.CopySourcePoints,
                mFileViewModel.ExtendedMode)
            {
                NameLabelText = "Название канала",
                ResetNameTextToName = true,
                TriggerAction = TriggerSectionNumberG1,
                TriggerInputValueField = new[]
                {
                    mSectionNumber
                }
            };

            var formulaUnbalance = new FormulaItem(235, null, "uicon",
                new DisbalanceVoltageFormula(),
                new[]
                {
                    new InputValueGroup(gSectionNumberGroup),
                    new InputValueGroup(gUABCVoltageGroup)
                },
                mFileViewModel.CopySourcePoints,
                mFileViewModel.ExtendedMode)
            {
                NameLabelText = "Название канала",
                ResetNameTextToName = true,
                TriggerAction = TriggerSectionNumberG1,
                TriggerInputValueField = new[]
                {
                    mSectionNumber
                }
            };

            // This item and the frequency, derivative, averaging and angle items take Frequency
            // along with PointCount and CountPointPeriod, where the DFT-based items take
            // CoefficientDFT.
            var formulaStraightAngleDerivativeSequentialVoltage = new FormulaItem(236, null, "uicon",
                new AnglePositiveSequenceVoltageDerivativeFormula(
                    mFileViewModel.Data.PointCount,
                    mFileViewModel.Data.CountPointPeriod,
                    mFileViewModel.Data.Frequency),
                new[]
                {
                    new InputValueGroup(gSectionNumberGroup),
                    new InputValueGroup(gUABCVoltageGroup)
                },
                mFileViewModel.CopySourcePoints,
                mFileViewModel.ExtendedMode)
            {
                NameLabelText = "Название канала",
                ResetNameTextToName = true,
                TriggerAction = TriggerSectionNumberG1,
                TriggerInputValueField = new[]
                {
                    mSectionNumber
                }
            };

            // This item holds RealPartVoltageFormula with the positive, negative and phase
            // selector, while formulaAllegedVoltage holds AllegedPartVoltageFormula.
            var formulaRealVoltage = new FormulaItem(237, null, "uicon",
                new RealPartVoltageFormula(mFileViewModel.Data.PointCount),
                new[]
                {
                    new InputValueGroup(gSectionNumberGroup),
                    new InputValueGroup(gVoltageSymmetricGroup),
                    new InputValueGroup(gUABCVoltageGroup, 1),
                    new InputValueGroup(gUPhaseVoltageGroup, 2)
                },
                false,
                false)
            {
                NameLabelText = "Название канала",
                ResetNameTextToName = true
            };

            var formulaAllegedVoltage = new FormulaItem(238, null, "uicon",
                new AllegedPartVoltageFormula(mFileViewModel.Data.PointCount),
                new[]
                {
                    new InputValueGroup(gSectionNumberGroup),
                    new InputValueGroup(gVoltagePhaseGroup),
                    new InputValueGroup(gUABCVoltageGroup, 1),
                    new InputValueGroup(gUPhaseVoltageGroup, 2)
                },
                false,
                false)
            {
                NameLabelText = "Название канала",
                ResetNameTextToName = true
            };

            // The name follows both the line-voltage choice and the section choice. Group 0 is the
            // sinusoid group, as GetShowLikeSinWave requires.
            var formulaLineVoltage = new FormulaItem(239, null, "uicon",
                new LineVoltageFormula(mFileViewModel.Data.PointCount, mFileViewModel.Data.CountPointPeriod, mFileViewModel.Data.CoefficientDFT),
                new[]
                {
                    new InputValueGroup(gSectionNumberUsinusGroup),
                    new InputValueGroup(gLineVoltageNameGroup),
                    new InputValueGroup(gUABCVoltageGroup)
                },
                mFileViewModel.CopySourcePoints,
                mFileViewModel.ExtendedMode)
            {
                NameLabelText = "Название канала",
                ResetNameTextToName = true,
                TriggerAction = TriggerLineVoltageAndSectionNumber,
                TriggerInputValueField = new[]
                {
                    mSectionNumber,
                    mLineVoltageName
                },
                GetUsePointValues = GetShowLikeSinWave
            };

            // The four harmonic-aware power items share the group order of section, harmonic,
            // voltages, then currents, and are named through TriggerSectionNumberAndHarmonic.
            // formulaPowerFull and formulaActivePower both hold a PowerFormula and differ only in
            // its boolean argument.
            var formulaPowerFull = new FormulaItem(251, null, "picon",
                new PowerFormula(false),
                new[]
                {
                    new InputValueGroup(gSectionNumberGroup),
                    new InputValueGroup(gHarmonicNumberGroup),
                    new InputValueGroup(gUABCVoltageGroup),
                    new InputValueGroup(gIABCCurrentGroup)
                },
                mFileViewModel.CopySourcePoints,
                mFileViewModel.ExtendedMode)
            {
                NameLabelText = "Название канала",
                ResetNameTextToName = true,
                TriggerAction = TriggerSectionNumberAndHarmonic,
                TriggerInputValueField = new[]
                {
                    mSectionNumber,
                    mHarmonicNumber
                }
            };

            var formulaActivePower = new FormulaItem(252, null, "picon",
                new PowerFormula(true),
                new[]
                {
                    new InputValueGroup(gSectionNumberGroup),
                    new InputValueGroup(gHarmonicNumberGroup),
                    new InputValueGroup(gUABCVoltageGroup),
                    new InputValueGroup(gIABCCurrentGroup)
                },
                mFileViewModel.CopySourcePoints,
                mFileViewModel.ExtendedMode)
            {
                NameLabelText = "Название канала",
                ResetNameTextToName = true,
                TriggerAction = TriggerSectionNumberAndHarmonic,
                TriggerInputValueField = new[]
                {
                    mSectionNumber,
                    mHarmonicNumber
                }
            };

            var formulaFullPower = new FormulaItem(253, null, "picon",
                new FullPowerFormula(),
                new[]
                {
                    new InputValueGroup(gSectionNumberGroup),
                    new InputValueGroup(gHarmonicNumberGroup),
                    new InputValueGroup(gUABCVoltageGroup),
                    new InputValueGroup(gIABCCurrentGroup)
                },
                mFileViewModel.CopySourcePoints,
                mFileViewModel.ExtendedMode)
            {
                NameLabelText = "Название канала",
                ResetNameTextToName = true,
                TriggerAction = TriggerSectionNumberAndHarmonic,
                TriggerInputValueField = new[]
                {
                    mSectionNumber,
                    mHarmonicNumber
                }
            };

            var formulaCosPhi = new FormulaItem(254, null, "picon",
                new CosinePhiFormula(),
                new[]
                {
                    new InputValueGroup(gSectionNumberGroup),
                    new InputValueGroup(gHarmonicNumberGroup),
                    new InputValueGroup(gUABCVoltageGroup),
                    new InputValueGroup(gIABCCurrentGroup)
                },
                mFileViewModel.CopySourcePoints,
                mFileViewModel.ExtendedMode)
            {
                NameLabelText = "Название канала",
                ResetNameTextToName = true,
                TriggerAction = TriggerSectionNumberAndHarmonic,
                TriggerInputValueField = new[]
                {
                    mSectionNumber,
                    mHarmonicNumber
                }
            };

            // Positive-sequence power is the power item without a harmonic group, so it uses the
            // plain section trigger. It is attached to the tree only in the Mode block.
            var formulaStraightSequencePower = new FormulaItem(255, null, "picon",
                new PositiveSequencePowerFormula(),
                new[]
                {
                    new InputValueGroup(gSectionNumberGroup),
                    new InputValueGroup(gUABCVoltageGroup),
                    new InputValueGroup(gIABCCurrentGroup)
                },
                mFileViewModel.CopySourcePoints,
                mFileViewModel.ExtendedMode)
            {
                NameLabelText = "Название канала",
                ResetNameTextToName = true,
                TriggerAction = TriggerSectionNumberG1,
                TriggerInputValueField = new[]
                {
                    mSectionNumber
                }
            };

            // The PDR items take the section, the kп and Fмч parameters, the voltages of two
            // sections and the phase currents. TriggerSectionNumberPDR only renames, leaving the
            // tags "1" and "2" on the section voltage groups as built.
            var formulaStraightSequence = new FormulaItem(256, null, "picon",
                new PDR_PositiveSequenceFormula(),
                new[]
                {
                    new InputValueGroup(gSectionNumberGroup),
                    new InputValueGroup(gKFLGroup),
                    new InputValueGroup(gUABCSection1VoltageGroup),
                    new InputValueGroup(gUABCSection2VoltageGroup),
                    new InputValueGroup(gIABCCurrentGroup)
                },
                mFileViewModel.CopySourcePoints,
                mFileViewModel.ExtendedMode)
            {
                NameLabelText = "Название канала",
                ResetNameTextToName = true,
                TriggerAction = TriggerSectionNumberPDR,
                TriggerInputValueField = new[]
                {
                    mSectionNumber
                }
            };

            var formulaReverseSequence = new FormulaItem(257, null, "picon",
                new PDR_NegativeSequenceFormula(),
                new[]
                {
                    new InputValueGroup(gSectionNumberGroup),
                    new InputValueGroup(gKFLGroup),
                    new InputValueGroup(gUABCSection1VoltageGroup),
                    new InputValueGroup(gUABCSection2VoltageGroup),
                    new InputValueGroup(gIABCCurrentGroup)
                },
                mFileViewModel.CopySourcePoints,
                mFileViewModel.ExtendedMode)
            {
                NameLabelText = "Название канала",
                ResetNameTextToName = true,
                TriggerAction = TriggerSectionNumberPDR,
                TriggerInputValueField = new[]
                {
                    mSectionNumber
                }
            };

            // Puts the phase selector in group 1, ahead of the parameters. The name follows both
            // the phase and the section through TriggerPhasePDRAndSectionNumber.
            var formulaPhaseSequence = new FormulaItem(258, null, "picon",
                new PDR_PhaseFormula(mFileViewModel.Data.PointCount, mFileViewModel.Data.CountPointPeriod, mFileViewModel.Data.CoefficientDFT),
                new[]
                {
                    new InputValueGroup(gSectionNumberGroup),
                    new InputValueGroup(gFiPowerPDRGroup),
                    new InputValueGroup(gKFLGroup),
                    new InputValueGroup(gUABCSection1VoltageGroup),
                    new InputValueGroup(gUABCSection2VoltageGroup),
                    new InputValueGroup(gIABCCurrentGroup)
                },
                mFileViewModel.CopySourcePoints,
                mFileViewModel.ExtendedMode)
            {
                NameLabelText = "Название канала",
                ResetNameTextToName = true,
                TriggerAction = TriggerPhasePDRAndSectionNumber,
                TriggerInputValueField = new[]
                {
                    mSectionNumber,
                    mPhasePowerPDR
                }
            };

            // Five single-signal items list inputSignalInitialize, the same array that forms
            // gSignalGroup, as their trigger fields, so choosing the channel renames them through
            // TriggerSignal. They all share this one picker instance.
            var formulaFreqValue = new FormulaItem(271, null, "freqicon",
                new FrequencyValueFormula(
                    mFileViewModel.Data.PointCount,
                    mFileViewModel.Data.CountPointPeriod,
                    mFileViewModel.Data.Frequency),
                new[]
                {
                    new InputValueGroup(gSignalGroup)
                },
                mFileViewModel.CopySourcePoints,
                mFileViewModel.ExtendedMode)
            {
                NameLabelText = "Название канала",
                ResetNameTextToName = true,
                TriggerAction = TriggerSignal,
                TriggerInputValueField = inputSignalInitialize
            };

            var formulaDerivativeFreqValue = new FormulaItem(272, null, "freqicon",
                new DerivativeFrequencyValueFormula(
                    mFileViewModel.Data.PointCount,
                    mFileViewModel.Data.CountPointPeriod,
                    mFileViewModel.Data.Frequency),
                new[]
                {
                    new InputValueGroup(gSignalGroup)
                },
                mFileViewModel.CopySourcePoints,
                mFileViewModel.ExtendedMode)
            {
                NameLabelText = "Название канала",
                ResetNameTextToName = true,
                TriggerAction = TriggerSignal,
                TriggerInputValueField = inputSignalInitialize
            };
            // TwoHarmonicValueFormula is built without any file data, unlike the other items in
            // this category.
            var formulaSignalAmplitude = new FormulaItem(281, null, "ficon",
                new TwoHarmonicValueFormula(),
                new[]
                {
                    new InputValueGroup(gSignalGroup)
                },
                mFileViewModel.CopySourcePoints,
                mFileViewModel.ExtendedMode)
            {
                NameLabelText = "Название канала",
                ResetNameTextToName = true,
                TriggerAction = TriggerSignal,
                TriggerInputValueField = inputSignalInitialize
            };

            // The derivative item puts gUsedValueGroup before the signal, so the instant,
            // amplitude or angle choice is group 0 and the channel is group 1.
            var formulaSignalDerivative = new FormulaItem(282, null, "ficon",
                new SignalDerivativeFormula(
                    mFileViewModel.Data.PointCount,
                    mFileViewModel.Data.CountPointPeriod,
                    mFileViewModel.Data.Frequency),
                new[]
                {
                    new InputValueGroup(gUsedValueGroup),
                    new InputValueGroup(gSignalGroup)
                },
                mFileViewModel.CopySourcePoints,
                mFileViewModel.ExtendedMode)
            {
                NameLabelText = "Название канала",
                ResetNameTextToName = true,
                TriggerAction = TriggerSignal,
                TriggerInputValueField = inputSignalInitialize
            };

            // The averaging item uses the smaller settings group, which holds only mUseValue and
            // L.
            var formulaSignalAmplitudeAverage = new FormulaItem(283, null, "ficon",
                new SignalAveragingFormula(
                    mFileViewModel.Data.PointCount,
                    mFileViewModel.Data.CountPointPeriod,
                    mFileViewModel.Data.Frequency),
                new[]
                {
                    new InputValueGroup(gAngleSignalsValueAngleGroup),
                    new InputValueGroup(gSignalGroup)
                },
                mFileViewModel.CopySourcePoints,
                mFileViewModel.ExtendedMode)
            {
                NameLabelText = "Название канала",
                ResetNameTextToName = true,
                TriggerAction = TriggerSignal,
                TriggerInputValueField = inputSignalInitialize
            };

            // mAngleSignalsValue in group 1 chooses between the phase voltages (number 1) and a
            // single signal (number 2). Only the section triggers renaming, and
            // TriggerSectionNumberG1 then retags groups 1 to 3.
            var formulaAngleSequence = new FormulaItem(291, null, "aicon",
                new AngleSignalFormula(
                    mFileViewModel.Data.PointCount,
                    mFileViewModel.Data.CountPointPeriod,
                    mFileViewModel.Data.Frequency),
                new[]
                {
                    new InputValueGroup(gSectionNumberGroup),
                    new InputValueGroup(gAngleSignalsValueGroup),
                    new InputValueGroup(gUABCVoltageGroup, 1),
                    new InputValueGroup(gSignalGroup, 2)
                },
                mFileViewModel.CopySourcePoints,
                mFileViewModel.ExtendedMode)
            {
                NameLabelText = "Название канала",
                ResetNameTextToName = true,
                TriggerAction = TriggerSectionNumberG1,
                TriggerInputValueField = new[]
                {
                    mSectionNumber
                }
            };

            // This item has no section group, and its name depends only on the angle mode. Mode 1
            // uses both section voltage groups and mode 2 the two free signals.
            var formulaTwoSignalsAngle = new FormulaItem(292, null, "aicon",
                new TwoSignalsAngleFormula(),
                new[]
                {
                    new InputValueGroup(gTwoSignalsAngleValueGroup),
                    new InputValueGroup(gUABCSection1VoltageGroup, 1),
                    new InputValueGroup(gUABCSection2VoltageGroup, 1),
                    new InputValueGroup(gTwoSignalsGroup, 2)
                },
                mFileViewModel.CopySourcePoints,
                mFileViewModel.ExtendedMode)
            {
                NameLabelText = "Название канала",
                ResetNameTextToName = true,
                TriggerAction = TriggerTwoSignalsAngle,
                TriggerInputValueField = new[]
                {
                    mTwoSignalsAngleValue
                }
            };

            var formulaRes = new FormulaItem(301, null, "zicon",
                new ResistanceFormula(
                    mFileViewModel.Data.PointCount,
                    mFileViewModel.Data.CountPointPeriod),
                new[]
                {
                    new InputValueGroup(gSectionNumberGroup),
                    new InputValueGroup(gResistanceNameGroup),
                    new InputValueGroup(gUABCVoltageGroup, 1),
                    new InputValueGroup(gIABCCurrentGroup, 1),
                    new InputValueGroup(g3I0UGroup, 2),
                    new InputValueGroup(gUIGroup, 3)
                },
                mFileViewModel.CopySourcePoints,
                mFileViewModel.ExtendedMode)
            {
                NameLabelText = "Название канала",
                ResetNameTextToName = true,
                TriggerAction = TriggerResistanceAndSectionNumber,
                TriggerInputValueField = new[]
                {
                    mSectionNumber,
                    mResistanceName
                }
            };
            //мгновенных значений токов ('i')
            currentNodeCurrent.Children.Add(formulaStraightSequentialCurrent);
            // Children appear in the order added. The items added in this part are present in
            // every mode, and the ones in the Mode block are appended after them in each category.
            currentNodeCurrent.Children.Add(formulaReverseSequentialCurrent);
            currentNodeCurrent.Children.Add(formulaZeroSequentialCurrent);

            //мгновенных значений напряжения ('u')
            currentNodeVoltage.Children.Add(formulaStraightSequentialVoltage);
            currentNodeVoltage.Children.Add(formulaReverseSequentialVoltage);
            currentNodeVoltage.Children.Add(formulaZeroSequentialVoltage);
            currentNodeVoltage.Children.Add(formulaU0Calc);
            currentNodeVoltage.Children.Add(formulaUnbalance);
            currentNodeVoltage.Children.Add(formulaStraightAngleDerivativeSequentialVoltage);
            currentNodeVoltage.Children.Add(formulaLineVoltage);

            //'p'
            currentNodePower.Children.Add(formulaPowerFull);
            currentNodePower.Children.Add(formulaActivePower);
            currentNodePower.Children.Add(formulaFullPower);
            currentNodePower.Children.Add(formulaCosPhi);

            //'freq'
            currentNodeFrequency.Children.Add(formulaFreqValue);

            //'f'
            currentNodeGeneral.Children.Add(formulaSignalAmplitude);
            currentNodeGeneral.Children.Add(formulaSignalDerivative);
            currentNodeGeneral.Children.Add(formulaSignalAmplitudeAverage);

            //'angle'
            currentNodeAngle.Children.Add(formulaAngleSequence);
            currentNodeAngle.Children.Add(formulaTwoSignalsAngle);

            //'z'
            currentNodeResistance.Children.Add(formulaRes);

            // The user formula node and the extended items are attached only when the file model's
            // Mode is at least 1. Below that, mUserFormulaNode still exists and still receives
            // formulas from mUserFormulaList, but it is not part of the tree. Because it is added
            // to mRoot before currentNode, it is listed first.
            if (mFileViewModel.Mode >= 1)
            {
                //пользовательские формулы
                mRoot.Children.Add(mUserFormulaNode);

                currentNodeCurrent.Children.Add(formulaRealCurrent);
                currentNodeCurrent.Children.Add(formulaAllegedCurrent);
                currentNodeCurrent.Children.Add(formulaCalculatedPhaseB);
                currentNodeCurrent.Children.Add(formulaDifferential);

                currentNodeVoltage.Children.Add(formulaRealVoltage);
                currentNodeVoltage.Children.Add(formulaAllegedVoltage);

                currentNodePower.Children.Add(formulaStraightSequencePower);
                currentNodePower.Children.Add(formulaStraightSequence);
                currentNodePower.Children.Add(formulaReverseSequence);
                currentNodePower.Children.Add(formulaPhaseSequence);

                currentNodeFrequency.Children.Add(formulaDerivativeFreqValue);
            }

            //основные группы групп
            //формул
            currentNode.Children.Add(currentNodeCurrent);
            // Categories are attached after their children are filled, in this fixed order.
            currentNode.Children.Add(currentNodeVoltage);
            currentNode.Children.Add(currentNodePower);
            currentNode.Children.Add(currentNodeFrequency);
            currentNode.Children.Add(currentNodeGeneral);
            currentNode.Children.Add(currentNodeAngle);
            currentNode.Children.Add(currentNodeResistance);

            //Корневой элемент
            mRoot.Children.Add(currentNode);

            #region 4.Добавление формул из файла (если нужно)

            // Formulas handed in with the list are compiled with addtolist false. The list is left
            // as given, and each entry is appended to the user node in list order, which the index
            // reuse in AddUserFormulaSignal later relies on.
            if (mUserFormulaList == null)
                return;
            foreach (var uf in mUserFormulaList)
                AddUserFormulaSignal(uf.Name, uf.Formula, uf.Unit);

            #endregion 4.Добавление формул
        }

        #endregion Constructors

        #region Command

        #region VALUE

        /// <summary>
        /// Invariant culture for numeric fields and for ExpressionFormula parsing. As a field
        /// initializer it is set before the constructor body runs, even though it is declared after
        /// the constructor.
        /// </summary>
        private readonly System.Globalization.CultureInfo mCultureInformation = System.Globalization.CultureInfo.InvariantCulture;
        /// <summary>
        /// Source of the channel lists for the pickers and of the sample data read by the formulas.
        /// AddSignal also hands this model back to it through AddCalculatedSignal.
        /// </summary>
        private readonly FileViewModel mFileViewModel;
        /// <summary>
        /// Held by reference, so the caller sees every add, replace and remove made here. A null
        /// list makes the editor and file import refuse to add user formulas.
        /// </summary>
        private readonly List<UserFormulaData> mUserFormulaList;
        private readonly FormulaItem mUserFormulaNode;
        /// <summary>
        /// Fields for choices that trigger methods or several groups refer to; each is a single
        /// instance shared by every group that lists it.
        /// </summary>
        private readonly InputValueField mSectionNumber;
        private readonly InputValueField mHarmonicNumber;
        private readonly InputValueField mLineVoltageName;
        private readonly InputValueField mPhasePowerPDR;
        private readonly InputValueField mUseValue;
        private readonly InputValueField mTwoSignalsAngleValue;
        private readonly InputValueField mAngleSignalsValue;
        private readonly InputValueField mResistanceName;
        /// <summary>
        /// Kept beyond the constructor so that AddUserFormulaSignal can reuse the section group.
        /// </summary>
        private readonly ValueGroup gSectionNumberGroup;
        private readonly ValueGroup gHarmonicNumberGroup;
        private readonly InputValueField mFormulaString;
        private readonly FormulaItem mRoot;
        /// <summary>
        /// Whatever the view selected, which may or may not be a FormulaItem.
        /// </summary>
        private object mSelectedValue;

        #endregion VALUE

        /// <summary>
        /// Exposes the root item, whose children are the user node (only when Mode is at least 1)
        /// and the calculated-formulas category node.
        /// </summary>
        public ITreeNode Root
        {
            get
            {
                return mRoot;
            }
        }

        public object SelectedValue
        {
            get
            {
                return mSelectedValue;
            }
            set
            {
                // Reference comparison: reselecting the same object returns before any clearing or
                // notification.
                if (mSelectedValue == value)
                    return;

                mSelectedValue = value;
                // A newly selected item starts from its defaults: name, section and the channels
                // found for it.
                if (SelectedFormula != null && SelectedFormula.ClearOnSelect)
                    SelectedFormula.Clear(false);
                // SelectedFormula is derived from mSelectedValue, so both property names are
                // raised.
                RaisePropertyChanged(nameof(SelectedValue));
                RaisePropertyChanged(nameof(SelectedFormula));
            }
        }

        /// <summary>
        /// Null whenever the selection is not a FormulaItem, which every command here treats as
        /// nothing to act on.
        /// </summary>
        public FormulaItem SelectedFormula
        {
            get
            {
                return mSelectedValue as FormulaItem;
            }
        }

        /// <summary>
        /// Добавление сигнала
        /// </summary>
        public void AddSignal()
        {
            // Checks the selected item, then either compiles the editor contents as a user formula
            // or lets the file model build the channel from this model. After a successful add the
            // item is cleared and a message box reports success or the formula's error flag.
            var res = true;
            var isUserFormula = ReferenceEquals(SelectedFormula, mUserFormulaNode);

            // A group node adds nothing; a blank name or an input left empty is refused.
            if (SelectedFormula?.InputGroups == null)
                return;
            // The name is checked first: a blank NameText reports the item's NameLabelText.
            // Otherwise the first visible field that is either a channel picker with nothing
            // chosen, or a visible text field that is not a button and is blank, gives its
            // FriendlyLabel. A null result means nothing is missing.
            var missing = string.IsNullOrWhiteSpace(SelectedFormula.NameText) ? SelectedFormula.NameLabelText :
                SelectedFormula.InputGroups.Where(g => g.IsVisible == Visibility.Visible && g.InputFields != null).SelectMany(g => g.InputFields)
                    .FirstOrDefault(f => f.IsChartListVisible ? f.SelectedValue == null : f.IsTextVisible && !f.ShowButton && string.IsNullOrWhiteSpace(f.Text))?.FriendlyLabel;
            if (missing != null)
            {
                // TrimEnd drops a trailing colon, so the formula field's label "Формула:" is
                // reported as "Формула".
                MessageBox.Show(string.Format("Не задано значение поля \"{0}\".", missing.TrimEnd(':')), "Расчетные сигналы", MessageBoxButton.OK, MessageBoxImage.Stop, MessageBoxResult.OK);
                return;
            }

            // The editor's name, formula and unit are trimmed before compiling, and res takes the
            // result of AddUserFormulaSignal, so a failed compile or a null list produces no
            // success message.
            if (isUserFormula)
            {
                var fnname = mUserFormulaNode.NameText?.Trim();
                var fnstring = mUserFormulaNode.InputGroups[0].InputFields[0].Text?.Trim();
                var unit = mUserFormulaNode.InputGroups[0].InputFields[1].Text?.Trim();
                res = AddUserFormulaSignal(fnname, fnstring, unit, true);
            }
            else
            {
                // For built-in items res stays true. The file model receives this model together
                // with the fixed colour sequence and the position after the analog channels.
                mFileViewModel.AddCalculatedSignal(this, FileViewModel.PLOT_COLOR_INDEX_SEQUENCE, FileViewModel.ChartInsertPosition.AfterAnalog);
            }

            if (res)
            {
                var fi = SelectedFormula;

                if (fi != null)
                {
                    fi.Clear(!isUserFormula);
                }

                // mErrorInputValue is read after the add and the Clear. The user editor node was
                // built with a null formula, so for it this test reaches the success message.
                if (fi != null && fi.Formula != null && fi.Formula.mErrorInputValue)
                {
                    MessageBox.Show("Добавлен нулевой сигнал (Null) ввиду ошибки входных данных используемых в формуле. Для решения проблемы обратитесь к разработчику программы." +
                        "\n \n" +
                        "*Вероятно была нарушена архитектура данных используемых для расчётных сигналов или архитектура выбранной формулы.", "Расчетные сигналы", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }
                else
                {
                    MessageBox.Show("Сигнал добавлен", "Расчетные сигналы", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                }
            }
        }

        #region AddUserFormulaSignal

        /// <summary>
        /// Добавление пользовательской формулы
        /// </summary>
        /// <param name="fnname">Название сигнала</param>
        /// <param name="fnstring">Формула</param>
        /// <param name="unit">Единица измерения</param>
        /// <param name="addtolist">Добавлять ли в список формул</param>
        /// <returns></returns>
        private bool AddUserFormulaSignal(string fnname, string fnstring, string unit, bool addtolist = false)
        {
            //не добавляем если нет информации для добавления
            if (addtolist && mUserFormulaList == null)
                return false;

            // Compiles one named expression into an ExpressionFormula, optionally records it in
            // mUserFormulaList, and adds or replaces its FormulaItem under mUserFormulaNode. It
            // returns false when the list is needed but null, when the name or formula is blank,
            // or when compiling fails, and true once the item is in the tree.
            var result = false;

            //обязательные поля: название и формула
            if (string.IsNullOrWhiteSpace(fnname) || string.IsNullOrWhiteSpace(fnstring))
                return result;

            // Only these three exception types are shown and turned into a false result, since
            // varcount stays -1 for each of them. Any other exception from the constructor passes
            // to the caller.
            ExpressionFormula fn = null;
            var varcount = -1;
            try
            {
                //формула
                fn = new ExpressionFormula(fnname, fnstring, unit, mCultureInformation);
                varcount = fn.Variables.Count;
            }
            catch (CalcEngine.ExpressionException x)
            {
                MessageBox.Show(x.Message, "Расчетная формула", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
            catch (ArgumentException x)
            {
                MessageBox.Show(x.Message, "Расчетная формула", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
            catch (FormatException x)
            {
                MessageBox.Show(x.Message, "Расчетная формула", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
            // varcount is -1 only after a compile error has already been shown; a successful
            // compile gives zero or more.
            if (varcount < 0)
                return result;

            // findex is used again below to overwrite mUserFormulaNode.Children at the same
            // position. This relies on the user formula list and the user node's children being
            // kept in the same order. Names are matched exactly and case-sensitively. On a match
            // the formula text and unit in the list are replaced. When addtolist is false, findex
            // stays -1 and the new item is always appended.
            var findex = -1;
            //добавление в список пользовательских формул
            if (addtolist)
            {
                //ищем существующую формулу по имени
                findex = mUserFormulaList.FindIndex(r => r.Name.Equals(fnname));
                //если есть - заменяем
                if (findex >= 0)
                {
                    mUserFormulaList[findex].Formula = fnstring;
                    mUserFormulaList[findex].Unit = unit;
                }
                //если нет - создаём
                else
                    mUserFormulaList.Add(new UserFormulaData(fnname, fnstring, unit));
            }

            //входы формулы
            InputValueGroup[] inputs = null;

            // Each variable becomes an input field bound to the file model with no filter, so any
            // channel may be picked for it. The section group comes first so that
            // TriggerSectionNumberG1 renames and retags as it does for built-in items. A blank
            // variable key gets no field, leaving its slot at the end of infs null.
            if (varcount > 0)
            {
                var infs = new InputValueField[varcount];
                var i = 0;
                foreach (var v in fn.Variables)
                    if (!string.IsNullOrWhiteSpace(v.Key))
                        infs[i++] = new InputValueField(v.Key, mFileViewModel);
                inputs = new[]
                {
                    new InputValueGroup(gSectionNumberGroup),
                    new InputValueGroup(new ValueGroup("Входные значения", infs))
                };
            }
            else
            {
                // An expression without variables gets an empty group array rather than null.
                // AddSignal therefore does not treat the item as a category node, and its
                // missing-value check has nothing to look at.
                inputs = new InputValueGroup[0];
            }

            //элемент расчетных формул
            var fi = new FormulaItem(mUserFormulaNode.Id * 100 + mUserFormulaNode.Children.Count + 1, null, "ficon", fn, inputs, mFileViewModel.CopySourcePoints, false)
            {
                NameLabelText = "Название канала",
                ResetNameTextToName = true,
                TriggerAction = TriggerSectionNumberG1,
                TriggerInputValueField = new[]
                {
                    mSectionNumber
                }
            };
            // The id is the user node's Id times 100 plus the current child count plus 1: with two
            // user formulas present, the next one gets 103. Only these items are marked removable,
            // which RemoveSelectedItem requires.
            fi.CanBeRemoved = true;
            //заменяем существующую формулу в ноде пользовательских формул
            if (findex >= 0)
                mUserFormulaNode.Children[findex] = fi;
            else
                //сначала добавляем формулу в ноду пользовательских формул
                mUserFormulaNode.Add(fi, addtolist);
            result = true;

            return result;
        }

        #endregion AddUserFormulaSignal

        #region RemoveSelectedItem

        /// <summary>
        /// Удаление пользовательского элемента из списка
        /// </summary>
        public void RemoveSelectedItem()
        {
            //выбранный элемент с данными
            var fi = SelectedFormula;
            //можно удалить только пользовательскую формулу
            if (fi == null || !fi.CanBeRemoved || !mUserFormulaNode.Children.Contains(fi))
                return;

            // Removal touches both stores. The list entry is found by the item's Name with exact,
            // case-sensitive matching, and then the item leaves the user node. Built-in items fail
            // the CanBeRemoved or parent test and are left alone.
            if (mUserFormulaList != null)
            {
                //поиск элемента в списке формул по имени формулы
                var findex = mUserFormulaList.FindIndex(r => r.Name.Equals(fi.Name));
                //удаление из списка для последующего сохранения в файл
                if (findex >= 0)
                    mUserFormulaList.RemoveAt(findex);
            }

            //удаление из списка в дереве элементов
            mUserFormulaNode.Children.Remove(fi);
            // Selecting the user node goes through the SelectedValue setter, which clears the
            // editor when its ClearOnSelect is set.
            SelectedValue = mUserFormulaNode;
        }

        #endregion RemoveSelectedItem

        #region EditSelectedItem

        /// <summary>
        /// Редактирование пользовательского элемента
        /// </summary>
        public void EditSelectedItem()
        {
            //выбранный элемент с данными
            var fi = SelectedFormula;
            //можно редактировать только пользовательскую формулу
            if (fi == null || !mUserFormulaNode.Children.Contains(fi) || !(fi.Formula is ExpressionFormula fn))
                return;

            //вход пользовательских формул
            var clrInput = mUserFormulaNode.ClearOnSelect;
            // Clearing on select is switched off around the selection change so that the values
            // written below survive it; restoring the flag before SelectedValue is set would let
            // the setter wipe them. Saving later under a name that matches a list entry replaces
            // that formula, and any other name adds a new one.
            mUserFormulaNode.ClearOnSelect = false;
            //название формулы (для редактирования группы формул)
            mUserFormulaNode.NameText = fn.ShortName;
            //задаём значения в редактор новой формулы
            mUserFormulaNode.InputGroups[0].InputFields[0].Text = fn.ExpressionString;
            //задаём значения в стандартные поля формулы
            mUserFormulaNode.InputGroups[0].InputFields[1].Text = fn.Unit;

            //переход к редактору формулы
            SelectedValue = mUserFormulaNode;

            // Puts back the previous flag, so later plain selections of the editor behave as
            // before.
            mUserFormulaNode.ClearOnSelect = clrInput;
        }

        #endregion EditSelectedItem

        #region AddUserFormulaFromFile

        /// <summary>
        /// Добавление формул из файла формул (txt)
        /// </summary>
        /// <param name="inputValue"></param>
        private void AddUserFormulaFromFile(InputValueField inputValue)
        {
            //Сообщаем операционной системе что хотим открыть файл формул
            var of = new OpenFileDialog {Filter = "Text files (*.txt)|*.txt", InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)};
            //Если файл был выбран, переходим к чтению файла
            var dlgOk = of.ShowDialog();
            // ShowDialog returns a nullable bool, and anything but true, such as a cancel or a
            // closed dialog, ends the import.
            if (!dlgOk.HasValue || !dlgOk.Value)
                return;

            //чтение файла. имя формулы - формула (ед.изм)
            var fnres = ValueListTextFile.ReadTextFile(of.FileName);
            // Each entry's Key is the formula name and its Value the formula text, which may end
            // in a bracketed unit. A null or empty result adds nothing.
            if (fnres == null || fnres.Count <= 0)
                return;

            //добавление формул из файла
            foreach (var fn in fnres)
            {
                string unit = null;

                // A trailing "]" marks a unit: the text after the last "[" becomes the unit and
                // the rest the formula. Example: "Ua*Ia [Вт]" has "[" at index 6, so the unit is
                // Substring(7, 10 - 6 - 2) = "Вт" and the formula is "Ua*Ia". Without a "[" the
                // whole text, "]" included, stays the formula.
                var funit = fn.Value;
                if (funit.EndsWith("]", StringComparison.Ordinal))
                {
                    var indexUnit = funit.LastIndexOf('[');
                    if (indexUnit >= 0)
                    {
                        unit = funit.Substring(indexUnit + 1, funit.Length - indexUnit - 2).Trim();
                        funit = funit.Substring(0, indexUnit).TrimEnd();
                    }
                }

                // Each entry takes the editor's path with addtolist true, so a name already listed
                // is replaced. A bad entry shows its own error, and the remaining entries are
                // still processed. With a null list nothing is added.
                AddUserFormulaSignal(fn.Key, funit, unit, true);
            }
        }

        #endregion AddUserFormulaFromFile

        #region AddSymbolFunction

        /// <summary>
        /// Appends the button field's Label and "()" to the end of the formula text, whatever was
        /// typed before. If that Label is "SIN", "Ua+" becomes "Ua+SIN()", and an empty or null
        /// formula becomes just "SIN()".
        /// </summary>
        private void AddSymbolFunction(InputValueField inputValue)
        {
            mFormulaString.Text = mFormulaString.Text + inputValue.Label + "()";
        }

        #endregion AddSymbolFunction

        #endregion Command
    }
}
