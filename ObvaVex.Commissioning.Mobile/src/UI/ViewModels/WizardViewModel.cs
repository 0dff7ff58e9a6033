/*
 * Builds the data behind one wizard screen: it picks a page from the workspace wizard, chooses a
 * translation table from a .sti18n file in the wizard folder, and wraps the page's elements and
 * buttons in adapters the view binds to. Each adapter resolves its texts through
 * GetLocalizedTextFromKey, reads live parameter values from the active profile, and decides
 * visibility by evaluating the element's visibility expression with parameter values substituted
 * in. LoadPage must set CurrentLanguage before the adapters are built, because each adapter keeps
 * the language it was given.
 */
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using Pribero.Compiler.DataModel;
using ObvaVex.Components.ViewModels;
using ObvaVex.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Dynamic.Core;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class WizardViewModel : BaseMobileNavigableViewModel
    {
        public WizardPage Page { get; set; }

        public List<WizardElementAdapter> Elements { get; set; }

        public List<WizardElementAdapter> Buttons { get; set; }

        public string Title => GetLocalizedTextFromKey(CurrentLanguage, Page?.Title);

        public string Description => GetLocalizedTextFromKey(CurrentLanguage, Page?.Description);

        /// <summary>
        /// Null when the page names no background; otherwise the name is joined to the wizard
        /// folder.
        /// </summary>
        public string Background => string.IsNullOrWhiteSpace(Page?.Background) ? null : PathUtils.Combine(new[] { MobileWorkspace.Paths.WizardFolder, Page?.Background });

        public bool ShowTitle => !string.IsNullOrWhiteSpace(Title);

        public bool ShowSubtitle => !string.IsNullOrWhiteSpace(Description);

        public bool ShowBackground => !string.IsNullOrWhiteSpace(Background);

        /// <summary>
        /// When Buttons is null the left side is null, and the lifted comparison with 0 gives
        /// false.
        /// </summary>
        public bool ShowButtons => Buttons?.Count() > 0;

        public bool IsTypeList => Page?.Type == PageType.List;

        public bool IsTypeDetail => Page?.Type == PageType.Detail;

        public WizardElementAdapter DetailImage { get; set; }

        public Language CurrentLanguage { get; set; }

        /// <summary>
        /// Gives one wizard element its view-facing values; which properties mean anything depends
        /// on the element's concrete type, and the others come out empty or null.
        /// </summary>
        public class WizardElementAdapter : BaseViewModel
        {
            private MobileWorkspace MobileWorkspace { get; }

            public WizardElement Element { get; }

            public Language CurrentLanguage { get; }

            public string Title => GetLocalizedTextFromKey(CurrentLanguage, (Element as WizardPageText)?.Title);

            public string Subtitle => GetLocalizedTextFromKey(CurrentLanguage, (Element as WizardPageText)?.Subtitle);

            public string Text => GetLocalizedTextFromKey(CurrentLanguage, (Element as WizardButton)?.Text);

            public string Path => MobileWorkspace.Paths.WizardFolder.Combine((Element as WizardImage)?.Path);

            public bool ShowTitle => !string.IsNullOrWhiteSpace(Title);

            public bool ShowSubtitle => !string.IsNullOrWhiteSpace(Subtitle);

            public string Parameter => (Element as WizardPageParam)?.Parameter;

            public string ParameterName => GetLocalizedTextFromKey(CurrentLanguage, Parameter);

            public string ParameterValue => GetParameter();

            /// <summary>
            /// Evaluates the element's Visibility text as a boolean expression. Parameter names are
            /// replaced case-insensitively by format placeholders, string.Format then inserts each
            /// parameter's value, and System.Linq.Dynamic.Core parses and runs the result. A blank
            /// expression, or one that fails to parse or run, leaves the element visible; a result
            /// that is not a bool hides it.
            /// </summary>
            private bool IsVisibleAttribute
            {
                get
                {
                    if (string.IsNullOrWhiteSpace(Element.Visibility))
                    {
                        return true;
                    }
                    else
                    {
                        var visibility = Element.Visibility;

                        var parameters = MobileWorkspace.ActiveProfile.Parameters.ToList();
                        // The words true and false are handled as two extra pseudo-parameters, so
                        // they pass through the same substitution and come back as TRUE and FALSE.
                        parameters.Add(new ProfileParameter(new Parameter(new ParameterData("true") { Value = "TRUE", DataKind = Targeting.DataKind.BOOL })));
                        parameters.Add(new ProfileParameter(new Parameter(new ParameterData("false") { Value = "FALSE", DataKind = Targeting.DataKind.BOOL })));

                        // Longest names first so that a name contained in a longer one cannot
                        // split it: with Speed and SpeedMax, 'SpeedMax > 3' becomes '{0} > 3'
                        // before Speed is tried, and Speed then no longer matches.
                        var sortedParameters = parameters.OrderByDescending(p => p.Name.Length).ToList();

                        var watches = new List<string>();

                        var index = 0;
                        foreach (var parameter in sortedParameters)
                        {
                            if (visibility.Contains(parameter.Name, StringComparison.InvariantCultureIgnoreCase))
                            {
                                visibility = visibility.Replace(parameter.Name, $"{{{index++}}}", StringComparison.InvariantCultureIgnoreCase);

                                var value = default(Targeting.ValueUnion);

                                // A parameter's own Value wins; when it is blank, the watch's live
                                // reading is formatted for the data kind, and a missing or
                                // unreadable watch gives the text null.
                                watches.Add(string.IsNullOrWhiteSpace(parameter.Value) ? parameter.Watch?.Read(out value) == true ? value.ToText(parameter.DataKind) : "null" : parameter.Value);
                            }
                        }

                        try
                        {
                            var parser = System.Linq.Dynamic.Core.DynamicExpressionParser.ParseLambda(typeof(bool), string.Format(visibility, watches.ToArray()));

                            return parser.Compile().DynamicInvoke() is bool b && b;
                        }
                        catch (Exception)
                        {
                            return true;
                        }
                    }
                }
            }

            /// <summary>
            /// A parameter element is shown only when the active profile has a parameter of that
            /// name with a watch attached.
            /// </summary>
            private bool IsVisibleParameter => MobileWorkspace.ActiveProfile.Parameters.FirstOrDefault(param => param?.Name == (Element as WizardPageParam)?.Parameter)?.Watch != null;

            public bool IsVisible => (Element as WizardPageParam) != null ? IsVisibleParameter && IsVisibleAttribute : IsVisibleAttribute;

            public bool IsVisibleButton => !string.IsNullOrWhiteSpace(Text);

            public WizardElementAdapter(WizardElement element, MobileWorkspace mobileWorkspace, Language currentLanguage)
            {
                Element = element;
                MobileWorkspace = mobileWorkspace;
                CurrentLanguage = currentLanguage;

                // Parameter elements without actions get a default action that writes the
                // element's Value to its parameter; this changes the element object itself, so
                // later adapters over it see the action too.
                if (Element is WizardPageParam pageParam && (pageParam?.Actions is null || pageParam.Actions.Length == 0))
                {
                    Element.Actions = new WizardAction[] { new WizardAction() { Type = ActionType.Write, Param = pageParam.Parameter, Value = pageParam.Value } };
                }
            }

            private string GetParameter()
            {
                if (string.IsNullOrWhiteSpace(Parameter))
                {
                    return null;
                }

                // Exact, case-sensitive name match, unlike the case-insensitive matching in the
                // visibility expression.
                var parameter = MobileWorkspace.ActiveProfile.Parameters.FirstOrDefault(p => p.Name == Parameter);

                if (parameter is null)
                {
                    return null;
                }

                return $"{parameter.MultistateValue} {parameter.ConvertedUoMSymbol}";
            }
        }

        public WizardViewModel()
        {
            // Loads the configured starting page; any error text it returns is discarded.
            LoadPage(default(WizardPage));
        }

        /// <summary>
        /// Returns null on success and the error string when no page has the given ID or the page
        /// cannot be shown.
        /// </summary>
        public string LoadPage(string page)
        {
            var wizardPage = MobileWorkspace.Wizard.Pages.FirstOrDefault(p => p.ID == page);
            if (wizardPage == null)
            {
                return ApplicaStrings.Error;
            }
            else
            {
                return LoadPage(wizardPage);
            }
        }

        private string LoadPage(WizardPage page)
        {
            // A null page selects the wizard's starting page, or the first page when no starting
            // page is set.
            if (page != null)
            {
                Page = page;
            }
            else if (string.IsNullOrWhiteSpace(MobileWorkspace.Wizard?.Global?.StartingPage))
            {
                Page = MobileWorkspace.Wizard?.Pages.FirstOrDefault();
            }
            else
            {
                Page = MobileWorkspace.Wizard?.Pages.FirstOrDefault(p => p.ID == MobileWorkspace.Wizard?.Global?.StartingPage);
            }

            if (Page == null)
            {
                return ApplicaStrings.Error;
            }

            // Only the first translation file found directly in the wizard folder is used; without
            // one, CurrentLanguage keeps its previous value.
            var path = Directory.GetFiles(MobileWorkspace.Paths.WizardFolder, "*.sti18n", SearchOption.TopDirectoryOnly)?.FirstOrDefault();

            if (path != null)
            {
                var data = InternationalizationData.Load(path);

                if (data?.Languages != null && data.Languages.Length > 0)
                {
                    // Matches the language name against the two-letter code of the default UI
                    // culture ignoring case, so 'de' matches 'DE'; failing that, the language with
                    // no name is used, then the first one.
                    var profileLanguage = data.Languages.FirstOrDefault(l => l.Name?.ToUpperInvariant() == CultureInfo.DefaultThreadCurrentUICulture.TwoLetterISOLanguageName.ToUpperInvariant());

                    if (profileLanguage == null)
                    {
                        profileLanguage = data.Languages.FirstOrDefault(l => string.IsNullOrWhiteSpace(l.Name)) ?? data.Languages.FirstOrDefault();
                    }

                    var inputLanguage = profileLanguage;

                    CurrentLanguage = Language.Parse(inputLanguage);
                }
            }

            // Set after the language is chosen so the title comes out translated.
            PageTitle = Title;

            // Hidden elements are dropped here, once; visibility is not evaluated again until a
            // page is loaded again.
            Elements = Page?.Elements?.Select(e => new WizardElementAdapter(e, MobileWorkspace, CurrentLanguage))?.Where(e => e.IsVisible)?.ToList() ?? new List<WizardElementAdapter>();

            Buttons = Page?.Buttons?.Select(e => new WizardElementAdapter(e, MobileWorkspace, CurrentLanguage))?.Where(e => e.IsVisible)?.ToList() ?? new List<WizardElementAdapter>();

            // The first image element, taken whether or not it passes the visibility filter.
            DetailImage = Page?.Elements?.Where(e => e is WizardImage).Select(e => new WizardElementAdapter(e, MobileWorkspace, CurrentLanguage)).FirstOrDefault();

            return null;
        }

        public static string GetLocalizedTextFromKey(Language language, string key)
        {
            // Falls back to the key itself when there is no language or no translation; a null key
            // with no language gives the empty string.
            return language?.GetValue(key ?? "") ?? key ?? "";
        }
    }
}
