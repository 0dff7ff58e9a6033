/*
 * Charts logged and live measurement series by generating complete d3/JavaScript pages for two
 * WebViews, ChartLive and ChartLog, and filling them with data from LogManagementViewModel.
 * OnAppearing subscribes to the view model's PropertyChanged, fills the overflow toolbar, starts
 * the data load and launches a cancellable live-refresh task; OnDisappearing undoes each of these
 * steps. When LiveSeriesList or LogSeriesList changes, the handler turns the series into
 * JavaScript literals and generator code with GetSourceString, GetAreaSourceString, GetLineString
 * and GetAreaString. It splices these into a full page or, for live data already on screen, into a
 * smaller update script. Other property changes re-zoom the log chart, toggle toolbar items or
 * resize footer columns. The view model's RefreshLiveScript flag is the shared state that chooses
 * between loading a new live page and updating the one already shown.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;
using ObvaVex.Utils;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public partial class LogManagementView : OptionMenuContentPage
    {
        #region Private fields
        /// <summary>
        /// Overflow-menu item bound to the view model's export command. RefreshMenuItems adds it
        /// once, and no code here removes it afterwards.
        /// </summary>
        ToolbarItem exportEventsToolbarItem;
        /// <summary>
        /// Overflow-menu item that runs the data-refresh command. RefreshMenuItems shows it only
        /// while the live trend is not selected and removes it otherwise.
        /// </summary>
        ToolbarItem refreshDataToolbarItem;
        /// <summary>
        /// Overflow-menu item for restoring preset defaults. All three items keep the same instance
        /// for the page's lifetime, so the ToolbarItems.Contains checks in RefreshMenuItems can
        /// tell whether each one is already shown.
        /// </summary>
        ToolbarItem resetDefaultsToolbarItem;
        #endregion

        #region Private properties
        /// <summary>
        /// Gets the current view model, if any
        /// </summary>
        LogManagementViewModel ViewModel => BindingContext as LogManagementViewModel;
        #endregion

        #region Constructors
        /// <summary>
        /// Builds the three toolbar items but does not attach them; they reach ToolbarItems only
        /// when RefreshMenuItems runs from OnAppearing. Their command and text bindings are
        /// property paths, so they only resolve once a LogManagementViewModel is the binding
        /// context in effect.
        /// </summary>
        public LogManagementView()
        {
            // Must run before anything touches the XAML-named elements used later in this class,
            // such as ChartLive, ChartLog, Footer and QueryTime.
            InitializeComponent();
            // Secondary order puts the item in the page's secondary toolbar menu instead of
            // showing it as a primary toolbar button.
            exportEventsToolbarItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Secondary
            };
            // Both the command and the caption come from the view model, so the menu text can
            // change at run time without any code here.
            exportEventsToolbarItem.SetBinding(MenuItem.CommandProperty, "CmdExportLogs");
            exportEventsToolbarItem.SetBinding(MenuItem.TextProperty, "ExportLogsToolbarItemText");

            // Unlike the other two items, the refresh item has a fixed localized caption; only its
            // command is bound.
            refreshDataToolbarItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Secondary,
                Text = ApplicaStrings.Refresh
            };
            // CmdRefreshData is the one command whose menu entry comes and goes, depending on
            // IsLiveTrendSelected.
            refreshDataToolbarItem.SetBinding(MenuItem.CommandProperty, "CmdRefreshData");

            // Reset-defaults item, also placed in the secondary menu, with both its command and
            // its caption bound.
            resetDefaultsToolbarItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Secondary
            };
            resetDefaultsToolbarItem.SetBinding(MenuItem.CommandProperty, "CmdRestorePresetDefaults");
            resetDefaultsToolbarItem.SetBinding(MenuItem.TextProperty, "RestoreDefaultPresetsText");
        }
        #endregion

        #region Bindable properties
        #endregion

        #region Public properties
        #endregion

        #region Public methods
        #endregion

        #region Private methods
        /// <summary>
        /// Runs each time the page becomes visible. It expects BindingContext to already be a
        /// LogManagementViewModel, because ViewModel is dereferenced without a null check. The
        /// order matters: the handler is attached before InitializeData, so property changes raised
        /// from then on turn into chart updates. The menu is filled before any data arrives.
        /// </summary>
        protected override void OnAppearing()
        {
            // Lets the base page run its own appearing logic before this page adds handlers and
            // toolbar items.
            base.OnAppearing();
            // Paired with the unsubscribe in OnDisappearing. Each appear and disappear cycle adds
            // and removes exactly one handler, so repeated navigation does not stack duplicate
            // chart rebuilds.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // Fills the overflow menu for the current tab selection; later tab changes call it
            // again through ViewModel_PropertyChanged.
            RefreshMenuItems();

            // Starts the data load with a null argument. The chart pages are built later, when the
            // resulting series-list change notifications arrive at the handler.
            ViewModel.InitializeData(null);

            // Starts a new live-refresh loop only when none is running: there is no task yet, or
            // the previous one was cancelled or has finished. Coming back to the page while a loop
            // is still active keeps that loop and does not start a second one.
            if (ViewModel.LiveTask == null || ViewModel.LiveTask.IsCanceled || ViewModel.LiveTask.IsCompleted)
            {
                // Cancels any token source left over before replacing it. After OnDisappearing,
                // Cts is null, so the null-conditional call does nothing.
                ViewModel.Cts?.Cancel();
                // A fresh source is needed because a cancelled CancellationTokenSource cannot be
                // reset. Its token is shared by the DoAction wrapper and by RefreshLive.
                ViewModel.Cts = new CancellationTokenSource();
                // The task is stored on the view model so that the next OnAppearing and
                // OnDisappearing can inspect, cancel and dispose it. nameof(OnAppearing) and the
                // token are passed to TaskUtils.DoAction along with the work.
                ViewModel.LiveTask = TaskUtils.DoAction(() =>
                {
                    // ViewModel.Cts is read when the lambda runs, not when it is created.
                    return ViewModel.RefreshLive(ViewModel.Cts.Token);
                }, nameof(OnAppearing), ViewModel.Cts.Token);
            }
        }

        /// <summary>
        /// Tears down what OnAppearing set up: it detaches the handler, stops the live loop and
        /// resets the flag that chooses between a full page load and an incremental script. The
        /// null check lets the page disappear after its binding context has been cleared or
        /// replaced with another type.
        /// </summary>
        protected override void OnDisappearing()
        {
            // Base logic runs first, then the view-model cleanup.
            base.OnDisappearing();

            if (ViewModel != null)
            {
                // Once unsubscribed, a hidden page no longer rebuilds WebView content when the
                // view model keeps raising series changes.
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                // Signals RefreshLive, through the shared token, to stop; the task is not awaited
                // here. This step expects the Cts that OnAppearing created.
                ViewModel.Cts.Cancel();
                // Clearing the reference means the next OnAppearing has no old source to cancel.
                ViewModel.Cts = null;

                // Task.Dispose is only permitted on a task that has completed, so a loop that is
                // still running is simply dropped instead of disposed.
                if (ViewModel.LiveTask?.IsCompleted == true) ViewModel.LiveTask.Dispose();
                // A null task makes the check in OnAppearing start a new loop on the next
                // appearance.
                ViewModel.LiveTask = null;

                // Forces the next LiveSeriesList change to load a complete new HTML page instead
                // of injecting the update script. The update script depends on globals that only a
                // first page load creates.
                ViewModel.RefreshLiveScript = false;
            }
        }

        /// <summary>
        /// Serialises the line series into one JavaScript assignment, source = [...], with one
        /// object per series in list order. That order is the index i used for lines[i], ys[i] and
        /// the .n{i} paths on the page. A null list yields source = []. Each point becomes {x, y}:
        /// x is whole milliseconds since ObvaVex.Targeting.DateAndTime.MinValue, and y is the
        /// converted value or the literal null. The page's defined() callbacks turn a null y into a
        /// gap.
        /// </summary>
        string GetSourceString(System.Collections.Generic.List<SerieViewModel> series)
        {
            // Separator placed between the series objects in the array literal.
            var separator = " , ";
            // The null-conditional Select plus the fallback list keep a null input from throwing;
            // string.Join over the empty sequence then produces an empty array.
            var data = series?.Select(s =>
            {
                // Boolean series are drawn as filled step areas, so they use the series colour as
                // their fill; every other series gets a fixed fill string instead.
                var fill = s.IsBoolean ? s.Color : "#00000000";
                // State code read by the page's tooltip: 0 (boolean) shows an on/off circle, 1
                // (integer) shows the value with no decimals, 2 (anything else) shows one decimal.
                // A series with IsBoolean false and IsInteger true gets 1.
                var state = s.IsBoolean ? 0 : s.IsInteger ? 1 : 2;
                // Text fields go through EscapeJsString because they sit inside single-quoted
                // JavaScript literals. Min and Max are formatted with the invariant culture, so a
                // fractional value always uses a dot, and they are emitted as quoted strings. y
                // also uses the invariant culture. The (long) cast truncates x, so 1500.7 ms
                // becomes 1500.
                return $"{{ name:'{EscapeJsString(s.Label)}' , uom:'{EscapeJsString(s.Uom)}' , color:'{EscapeJsString(s.Color)}' , fill:'{EscapeJsString(fill)}' , min:'{EscapeJsString(FormattableString.Invariant($"{s.Min}"))}' , max:'{EscapeJsString(FormattableString.Invariant($"{s.Max}"))}' , state:'{state}' , source:[{string.Join(" , ", s.Source.Select(s1 => $"{{x:{(long)(s1.Date - ObvaVex.Targeting.DateAndTime.MinValue).TotalMilliseconds},y:{s1.ConvertedDoubleValue?.ToString(CultureInfo.InvariantCulture) ?? "null"}}}"))}]}}";
            }) ?? new System.Collections.Generic.List<string>();

            // The assignment is spliced both into the page's initialize() and into the live update
            // script; both expect a global named source.
            return $"source = [{string.Join(separator, data)}]";
        }

        /// <summary>
        /// Builds band data, sourceStripe = [...], from each series' AreaSource tuples. Item1 is
        /// the timestamp, Item2's value becomes both y and y0, and Item3's value becomes y1. The
        /// band's stroke colour is a fixed string and its fill takes the series colour, the reverse
        /// of a boolean line. The page draws each band between ays[i](y0) and ays[i](y1). A null
        /// input still yields an empty array.
        /// </summary>
        string GetAreaSourceString(System.Collections.Generic.List<SerieViewModel> series)
        {
            var separator = " , ";
            var data = series?.Select(s =>
            {
                // Same state encoding as GetSourceString, so the page can read bands and lines the
                // same way.
                var state = s.IsBoolean ? 0 : s.IsInteger ? 1 : 2;
                // x uses the same millisecond offset as the line points, so bands and lines share
                // the time scale xs[0].
                return $"{{ name:'{EscapeJsString(s.Label)}' , uom:'{EscapeJsString(s.Uom)}' , color:'#00000000' , fill:'{EscapeJsString(s.Color)}' , min:'{EscapeJsString(FormattableString.Invariant($"{s.Min}"))}' , max:'{EscapeJsString(FormattableString.Invariant($"{s.Max}"))}' , state:'{state}' , source:[{string.Join(" , ", s.AreaSource.Select(s1 => $"{{x:{(long)(s1.Item1 - ObvaVex.Targeting.DateAndTime.MinValue).TotalMilliseconds},y:{s1.Item2.ConvertedDoubleValue?.ToString(CultureInfo.InvariantCulture) ?? "null"},y0:{s1.Item2.ConvertedDoubleValue?.ToString(CultureInfo.InvariantCulture) ?? "null"},y1:{s1.Item3.ConvertedDoubleValue?.ToString(CultureInfo.InvariantCulture) ?? "null"}}}"))}]}}";
            }) ?? new System.Collections.Generic.List<string>();

            // The global must be named sourceStripe; the page's loops over bands and its min/max
            // domains index into it.
            return $"sourceStripe = [{string.Join(separator, data)}]";
        }

        private static string EscapeJsString(string value)
        {
            // Null maps to an empty string, so the JavaScript literal becomes an empty quoted
            // string instead of the text null.
            if (value == null)
                return string.Empty;
            // The capacity is only a starting size; each escaped character takes six characters,
            // so the result can be longer than the input.
            var sb = new System.Text.StringBuilder(value.Length);
            // Iterates over UTF-16 code units, so a character outside the basic plane is written
            // as two escapes, which JavaScript reads back as a surrogate pair.
            foreach (var c in value)
            {
                if (char.IsLetterOrDigit(c) || c == ' ' || c == '.' || c == ',' || c == '-' || c == '_' || c == '#' || c == '%')
                    sb.Append(c);
                else
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Emits two assignments per series. lines[i] draws in the main chart using xs[0] and
        /// ys[i][0]; brushLines[i] draws the same data in the lower context strip using xs[1] and
        /// ys[i][1]. Boolean series become step-after areas filled from 0 up to the value, so an
        /// on/off signal shows as blocks. Other series become lines whose curve is chosen by the
        /// series.
        /// </summary>
        string GetLineString(System.Collections.Generic.List<SerieViewModel> series)
        {
            string result = "";
            // For a null list series?.Count is null, and comparing an int with null is false, so
            // the loop body never runs and the result is an empty string.
            for (int i = 0; i < series?.Count; i++)
            {
                // The index i written into the script must match the series' position in
                // GetSourceString's output for the same list. This holds because both methods walk
                // the list in order.
                if (series[i].IsBoolean)
                {
                    // Step-after keeps each value flat until the next sample. defined() drops
                    // points whose y is null, which splits the shape at gaps.
                    result += $@"
				lines[{i}] = d3.area()
					.curve(d3.curveStepAfter)
					.x(function(d) {{ return xs[0](new Date(d.x)); }})
					.y0(function(d) {{ return ys[{i}][0](0); }})
					.y1(function(d) {{ return ys[{i}][0](d.y); }})
					.defined(function (d) {{ return d != 'undefined' && d.y != null; }});
				
				brushLines[{i}] = d3.area()
					.curve(d3.curveStepAfter)
					.x(function(d) {{ return xs[1](new Date(d.x)); }})
					.y0(function(d) {{ return ys[{i}][1](0); }})
					.y1(function(d) {{ return ys[{i}][1](d.y); }})
					.defined(function (d) {{ return d != 'undefined' && d.y != null; }});";
                }
                else
                {
                    // The curve factory name is formed by pasting series[i].Curve after d3.curve,
                    // so Curve must render as the suffix of a d3 curve factory; a value of Linear,
                    // for instance, yields d3.curveLinear.
                    result += $@"
				lines[{i}] = d3.line()
					.curve(d3.curve{series[i].Curve})
					.x(function(d) {{ return xs[0](new Date(d.x)); }})
					.y(function(d) {{ return ys[{i}][0](d.y); }})
					.defined(function (d) {{ return d != 'undefined' && d.y != null; }});
				
				brushLines[{i}] = d3.line()
					.curve(d3.curve{series[i].Curve})
					.x(function(d) {{ return xs[1](new Date(d.x)); }})
					.y(function(d) {{ return ys[{i}][1](d.y); }})
					.defined(function (d) {{ return d != 'undefined' && d.y != null; }});";
                }
            }

            // The returned text is spliced at the end of initialize() on a first load, and into
            // the live update script.
            return result;
        }

        /// <summary>
        /// Emits areas[i] generators for the bands: step-after shapes on the shared time scale
        /// xs[0], drawn between ays[i](y0) and ays[i](y1) and skipped where either bound is null.
        /// Unlike GetLineString it has no context-strip counterpart. It reads series.Count
        /// directly, so callers pass an empty list in place of null.
        /// </summary>
        string GetAreaString(System.Collections.Generic.List<SerieViewModel> series)
        {
            string result = "";
            for (int i = 0; i < series.Count; i++)
            {
                // Step-after matches the boolean lines, so band edges change exactly at the sample
                // instants.
                result += $@"
				areas[{i}] = d3.area()
					.curve(d3.curveStepAfter)
					.x(function(d) {{ return xs[0](new Date(d.x)); }})
					.y0(function(d) {{ return ays[{i}](d.y0); }})
					.y1(function(d) {{ return ays[{i}](d.y1); }})
					.defined(function (d) {{ return d != 'undefined' && d.y0 != null && d.y1 != null; }});";
            }
            return result;
        }



        /// <summary>
        /// Brings the overflow menu in line with the current view-model state and can be called any
        /// number of times. Every add is guarded by ToolbarItems.Contains, so running it on each
        /// appearance and on tab changes never duplicates an item. The export and reset items are
        /// only ever added here. The refresh item is added while the live trend is not selected and
        /// removed otherwise, including when no view model is bound.
        /// </summary>
        private void RefreshMenuItems()
        {
            // On the first pass the export item is added first, and later adds append after it.
            if (exportEventsToolbarItem != null && !ToolbarItems.Contains(exportEventsToolbarItem))
            {
                ToolbarItems.Add(exportEventsToolbarItem);
            }

            // Adds the reset-defaults item when it is missing. The null test is on
            // refreshDataToolbarItem, which the constructor always creates, so in practice only
            // the Contains test decides.
            if (refreshDataToolbarItem != null && !ToolbarItems.Contains(resetDefaultsToolbarItem))
            {
                ToolbarItems.Add(resetDefaultsToolbarItem);
            }

            // Whether refresh is offered depends on the live tab; with no view model bound, the
            // else branch runs and refresh is removed.
            if (ViewModel != null && !ViewModel.IsLiveTrendSelected)
            {
                // The guard tests resetDefaultsToolbarItem, which the constructor also always
                // creates. The add appends refresh after the other two items, so it is last in the
                // menu.
                if (resetDefaultsToolbarItem != null && !ToolbarItems.Contains(refreshDataToolbarItem))
                {
                    ToolbarItems.Add(refreshDataToolbarItem);
                }
            }
            else
            {
                // Removes refresh whenever the live trend is selected or no view model is bound;
                // when the item is not present, the Contains test skips the removal.
                if (resetDefaultsToolbarItem != null && ToolbarItems.Contains(refreshDataToolbarItem))
                {
                    ToolbarItems.Remove(refreshDataToolbarItem);
                }
            }

            // Called after every pass, whether or not the collection changed.
            OnToolbarItemAdded();
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Clears the ListView selection right after a tap, so no row stays highlighted and the
        /// same row can be tapped again. Setting SelectedItem to null raises ItemSelected once more
        /// with a null item, which the null check ignores instead of looping.
        /// </summary>
        private void DataList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
                (sender as ListView).SelectedItem = null;
        }

        /// <summary>
        /// Combines today's date at midnight with the picker's time of day and stores it on the
        /// view model; picking 14:30 gives today at 14:30. The chosen time always refers to the
        /// current day.
        /// </summary>
        private void QueryButton_Clicked(object sender, EventArgs e)
        {
            ViewModel.SelectedTimestampLiveTime = DateTime.Today + QueryTime.Time;
            // DateSelected runs through TaskUtils.DoAction, so the click returns without waiting
            // for the query.
            TaskUtils.DoAction(ViewModel.DateSelected, nameof(QueryButton_Clicked));
        }
        /// <summary>
        /// Central reaction to view-model changes. Because notifications are not assumed to arrive
        /// on the UI thread, every WebView, toolbar and layout change goes through
        /// IDispatcherService.ExecuteOnUiThread. Series changes build chart HTML or update scripts,
        /// SelectedTimeWindows re-zooms the log chart, tab-selection flags rebuild the menu, and
        /// tab-support flags resize footer columns. The outer try has an empty catch, so any
        /// exception is discarded and the current page stays as it was.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Property names are compared with nameof, so renaming a view-model property keeps
                // these cases in step.
                switch (e.PropertyName)
                {
                    // Live data changed. The code either loads the full live chart page or, once
                    // that page is loaded, pushes an update script that keeps the user's current
                    // zoom.
                    case nameof(ViewModel.LiveSeriesList):
                        {
                            // Returns if the binding context has been cleared or replaced by an
                            // object that is not a LogManagementViewModel.
                            if (ViewModel == null)
                                return;

                            // When something throws, the inner try only logs it. RefreshLiveScript
                            // then stays unchanged, so after a failed first load the next
                            // LiveSeriesList change tries a full load again.
                            try
                            {
                                // All four fragments are built for both branches, because the
                                // update script redefines the same globals that initialize() sets
                                // on a first load.
                                var source = GetSourceString(ViewModel.LiveSeriesList);
                                // A missing band list becomes an empty one, giving sourceStripe =
                                // [] and no area generators.
                                var areaSourceString = GetAreaSourceString(ViewModel.LiveAreaSeriesList ?? new System.Collections.Generic.List<SerieViewModel>());
                                var line = GetLineString(ViewModel.LiveSeriesList);
                                // GetAreaString reads Count without a null check, hence the same
                                // substitution.
                                var area = GetAreaString(ViewModel.LiveAreaSeriesList ?? new System.Collections.Generic.List<SerieViewModel>());

                                // True only after a full live page has been handed to ChartLive,
                                // until OnDisappearing resets it. Besides new data, the update
                                // script rebuilds the axes with culture-aware tick labels, where
                                // multiFormat picks a moment.js pattern from the calendar boundary
                                // a tick falls on. It also recreates the legend, recomputes the
                                // focus height and moves the brush to the current zoom window.
                                if (ViewModel.RefreshLiveScript)
                                {
                                    // Update script for a page that is already loaded. It does
                                    // nothing until the page has set loadCompleted to true after
                                    // its first zoom. It then replaces the source, lines,
                                    // brushLines, sourceStripe and areas globals, refits xs[1] to
                                    // the new time span, and applies the current transform
                                    // zoomTrans to get xs[0]. It resets each y-domain from the
                                    // series' min and max and rebinds data to the .n{i} and .na{i}
                                    // paths created by the first load. Doubled braces are literal
                                    // braces in this interpolated string.
                                    string script = $@"
										if('undefined' != typeof loadCompleted && loadCompleted == true) {{
											{source}

											{line}

											{areaSourceString}

											{area}

											tsExtent = d3.extent(source.map(function(s){{return s.source}}).flat(), function(d) {{ return d.x; }});

											xs[1].domain(d3.extent(source.map(function(s){{return s.source}}).flat(), function(d) {{ return new Date(d.x); }}));
											xs[0].domain(zoomTrans.rescaleX(xs[1]).domain());
				
											for(var i = 0; i< source.length; i++){{
												ys[i][0].domain([source[i].min,source[i].max]);
												ys[i][1].domain(ys[i][0].domain());
											}}

											for(var i = 0; i< sourceStripe.length; i++){{
												ays[i].domain([sourceStripe[i].min,sourceStripe[i].max]);
											}}

											for (var i = 0; i < source.length; i++) {{
												focus.select('.n'+i).datum(source[i].source).attr('d', lines[i]);
											}}

											for (var i = 0; i < sourceStripe.length; i++) {{
												focus.select('.na'+i).datum(sourceStripe[i].source).attr('d', areas[i]);
											}}

											for (var i = 0; i < source.length; i++) {{					
												context.select('.n'+i).datum(source[i].source).attr('d', brushLines[i]);
											}}

											for (var i = 0; i < ys.length; i++) {{
												yAxiss[i] = d3.axisRight(ys[i][0]).tickSize(-width);
											}}

											function monthDayFormat(lang)
											{{
												var format = 'DD MMM';
												if(lang == 'en' 
													|| lang == 'es-us'
													|| lang == 'ja' 
													|| lang == 'si' 
													|| lang == 'zn-cn'
													|| lang == 'zn-hk'	
													|| lang == 'zn-tw')
												{{
													format = 'MMM DD';
												}}
												return format;
											}}
	
											function yearMonthFormat(lang)
											{{
												var format = 'MMM YYYY';
												if(lang == 'ja' 
													|| lang == 'si' 
													|| lang == 'zn-cn'
													|| lang == 'zn-hk'	
													|| lang == 'zn-tw')
												{{
													format = 'YYYY MMM';
												}}
												return format;
											}}

											var actualCulture = '{DateUtils.ISOLanguage}';

											function multiFormat(date) {{
												return d3.timeMinute(date) < date ? moment(date).locale(actualCulture).format('LTS')
													: d3.timeHour(date) < date ? moment(date).locale(actualCulture).format('LT')
													: d3.timeDay(date) < date ? moment(date).locale(actualCulture).format('LT')
													: d3.timeMonth(date) < date ? moment(date).locale(actualCulture).format(monthDayFormat(actualCulture))
													: d3.timeYear(date) < date ? moment(date).locale(actualCulture).format(yearMonthFormat(actualCulture))
													: moment(date).locale(actualCulture).format('YYYY');
											}}

											for (var i = 0; i < xs.length; i++) {{
												xAxiss[i] = d3.axisBottom(xs[i]).tickFormat(multiFormat).ticks(4);
											}}

											xAxiss[0].tickSize(-height);

											createLegend();

											var legend = document.getElementById('legend');
											var con1 = document.getElementById('container1');
											var con11 = document.getElementById('container11');
											var con2 = document.getElementById('container2');

											con11.style.height = con1.style.height = (con1.parentElement.offsetHeight - legend.offsetHeight - con2.offsetHeight) + 'px';

											focus.select('.axis--x').call(xAxiss[0]).selectAll('text')   
												.style('text-anchor', 'end')
												.attr('transform', 'rotate(-30)')
												.style('font-size', '12px');
											context.select('.brush').call(brush.move, xs[0].range().map(zoomTrans.invertX, zoomTrans));
										}}";

                                    // On iOS the script is flattened before evaluation: each real
                                    // line feed becomes the two characters backslash and n, and
                                    // carriage returns and tabs are removed. Other platforms get
                                    // the script unchanged.
                                    if (DeviceInfo.Platform == DevicePlatform.iOS)
                                    {
                                        script = script.Replace("\n", @"\n");
                                        script = script.Replace("\r", "");
                                        script = script.Replace("\t", "");
                                    }

                                    // Runs on the UI thread because the WebView is a UI element.
                                    // The task returned by EvaluateJavaScriptAsync is neither
                                    // awaited nor inspected, so script errors inside the page are
                                    // not reported back here.
                                    IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(() =>
                                    {
                                        ChartLive.EvaluateJavaScriptAsync(script);
                                    });
                                }
                                else
                                {
                                    // First live load: collects every sample time across all live
                                    // series and sorts them to find the covered span. An empty
                                    // list makes Last() throw and a null list makes SelectMany
                                    // throw. Either way the inner catch logs it, no page is loaded
                                    // and RefreshLiveScript stays false.
                                    var ts = ViewModel.LiveSeriesList.SelectMany(s => s.Source).Select(s => s.Date).OrderBy(s => s).ToList();

                                    // Span from the earliest to the latest sample across all
                                    // series. The page's initial scale is dt.TotalMinutes/5, so 30
                                    // minutes of data start at scale 6 with the most recent 5
                                    // minutes visible.
                                    var dt = ts.Last() - ts.First();

                                    // Target width of the visible window, in minutes, at maximum
                                    // zoom.
                                    var timeWindowMins = 1;
                                    // Upper zoom limit is the span divided by the target window,
                                    // so at full zoom about one minute fills the chart. With 30
                                    // minutes of data the page's scale extent becomes [1, 30].
                                    var zoomParameter = dt.TotalMinutes / timeWindowMins;

                                    // Complete page for the live chart. It holds a focus chart
                                    // (svg #timeseries1) with one right-hand y-axis per series, a
                                    // context strip (svg #timeseries2) carrying a brush over the
                                    // full span, and a two-column legend table. d3.v5.js,
                                    // moment-with-locales.js and the Roboto font load by relative
                                    // URL, so they must be reachable under the BaseUrl set below.
                                    // Only single-brace holes are interpolated: the four
                                    // fragments, the date format, the ISO language and two
                                    // invariant-culture numbers. Any brace added to the JavaScript
                                    // must be doubled.
                                    var html = $@"
<!DOCTYPE html>
<meta charset='utf-8'>
<meta name='viewport' content='width=device-width, initial-scale=1'>
<html>
	<style>

        @font-face {{
            font-family: 'Roboto';
            src: url('Roboto-Regular.ttf')
        }}
			
		* {{
			margin: 0;
			padding: 0;
			font-size: 10pt;
			font-family: 'Roboto';
		}}
		
		.axis line{{
			stroke: lightgrey;
			stroke-opacity: 0.7;
			shape-rendering: crispEdges;
		}}

		.axis path{{
			stroke: lightgrey;
			stroke-opacity: 0.7;
			shape-rendering: crispEdges;
		}}

		.axis text{{
			fill: #777;
		}}
		
		.focus path{{
			clip-path: url(#clip1);
			fill: none;
			stroke-width: 1;
		}}
		
		.context path{{
			clip-path: url(#clip2);
			fill: none;
			stroke-width: 1;
		}}
		
		.zoom {{
			cursor: move;
			fill: none;
			pointer-events: all;
		}}
		
		.legend {{
			overflow: auto;
			white-space: nowrap;
		}}

		.selection {{
			stroke-width: 0px;
			fill:#7777;
		}}
		
		.a {{
			display: inline;
		}}
		
		.circle:before {{
			display: inline;
			content: ' \25CF ';
		}}
		
		::-webkit-scrollbar {{ 
			display: none; 
		}}
		
		*{{
			scrollbar-width: none;
            -webkit-user-select: none;  /* Chrome all / Safari all */
            -moz-user-select: none;     /* Firefox all */
		}}
		
	</style>
	<body>
		<div style='height:100vh;width:100vw'>
			<div id='container1' style='width:100%;height:100%'><div style='height:100%' id='container11'><svg height='100%' id='timeseries1'></svg></div></div>
			<div id='container2' style='width:100%'><svg id='timeseries2'></svg></div>
			<table id='legend' style='width:90%;padding:0.5cm;'></table>
		</div>
		<script src='d3.v5.js'></script>
		<script src='moment-with-locales.js'></script>
		<script>
		
			var source = [];
			var sourceStripe = [];
			var lines = [];
			var areas = [];
			var brushLines = [];
			var xs = [];
			var ys = [];
			var ays = [];
			var xAxiss = [];
			var yAxiss = [];
			var tsExtent = [];
			var margin = {{top: 0, right: 0, bottom: 0, left: 0}};
			var width = 0;
			var height = 0;
			var height2 = 0;
			var svg1 = d3.select('#timeseries1');
			var svg2 = d3.select('#timeseries2');
			var focus = null; 
			var context = null;
			var brush = d3.brushX();
			var zoom = d3.zoom();
			var zoomTrans = d3.zoomIdentity;
			var lastMinX = 0;
			var lastMaxX = 1;	

			var onlongtouch; 
			var timer;
			var touchduration = 500; //length of time we want the user to touch before we do something
			var isLongPress;

			var loadCompleted=false;

			function touchstart(event) {{
				isLongPress = false;
				clearTimeout(timer);
				timer = setTimeout(onlongtouch, touchduration, event); 
			}}

			function touchmove(event) {{
				if(isLongPress == false) {{
					if (timer)
						clearTimeout(timer);
				}} else {{
					var lineX = (event.touches[0].pageX - margin.left);
					setTooltipPositions(lineX);
				}}
			}}

			function touchend(event) {{
				if (timer)
					clearTimeout(timer);
				
				d3.select(document.getElementById('container1')).call(zoom);
				d3.select('.mouse-line').style('opacity', '0');
				d3.select('.mouse-line-box').style('opacity', '0');
				d3.select('.mouse-line-text').style('opacity', '0');
				d3.selectAll('.graph-circles').style('opacity', '0');
				d3.selectAll('.selected-circles').style('opacity', '0');
				d3.selectAll('.selected-text').style('opacity', '0');
				d3.selectAll('.text-value').style('opacity', '0');
				d3.selectAll('.circle-bool').style('opacity', '0');
			}}

			onlongtouch = function(event) {{
				isLongPress = true;
				d3.select(document.getElementById('container1')).on('.zoom', null);
				var lineX = (event.touches[0].pageX - margin.left);
				setTooltipPositions(lineX);
				d3.select('.mouse-line').style('opacity', '1');
				d3.select('.mouse-line-box').style('opacity', '0.9');
				d3.select('.mouse-line-text').style('opacity', '1');
			}}

			function formatDate(date,dateFormat)
			{{
				var result = dateFormat;
		
				var day = date.getDate().toString();
				var month = (date.getMonth() + 1).toString();
				var year = date.getFullYear().toString();
		
				var hour = date.getHours();
				var minute = date.getMinutes().toString();
				var second = date.getSeconds().toString();
		
				if(dateFormat.includes('dd'))
				{{
					if(day < 10)
					{{
						day = '0' + day;
					}}
					result = result.replace('dd', day);
				}}
				else if(dateFormat.includes('d'))
				{{
					result = result.replace('d', day);
				}}
		
				if(dateFormat.includes('MM'))		
				{{
					if(month < 10)
					{{
						month = '0' + month;
					}}
					result = result.replace('MM', month);
				}}
				else if(dateFormat.includes('M'))
				{{
					result = result.replace('M', month);
				}}
		
				if(dateFormat.includes('yyyy'))		
				{{
					result = result.replace('yyyy', year);
				}}
				else if(dateFormat.includes('yy'))
				{{
					result = result.replace('yy', year.substring(2,4));
				}}
				else if(dateFormat.includes('y'))
				{{
					result = result.replace('y', year.substring(3,4));
				}}
		
				if(dateFormat.includes('tt'))		
				{{	
					var ampm = (hour >= 12) ? 'PM' : 'AM';
					result = result.replace('tt', ampm);
				}}

				if (dateFormat.includes('HH'))		
				{{
					if(hour < 10)
					{{
						hour = '0' + hour;
					}}
					result = result.replace('HH', hour);
				}}
				else if(dateFormat.includes('H'))
				{{
					result = result.replace('H', hour);
				}}
		
				if(dateFormat.includes('hh'))		
				{{
					hour = (hour+11) % 12 + 1;
					var tmp = '0';
					if(hour < 10)
					{{
						tmp += hour.toString();
					}}
					else
					{{
						tmp = hour.toString();
					}}
					result = result.replace('hh', tmp);
				}}
				else if(dateFormat.includes('h'))
				{{
					hour = (hour+11) % 12 + 1;
					result = result.replace('h', hour.toString());
				}}
		
				if(dateFormat.includes('mm'))		
				{{
					if(minute < 10)
					{{
						minute = '0' + minute;
					}}
					result = result.replace('mm', minute);
				}}
				else if(dateFormat.includes('m'))
				{{
					result = result.replace('m', minute);
				}}
		
				if(dateFormat.includes('ss'))		
				{{
					if(second < 10)
					{{
						second = '0' + second;
					}}
					result = result.replace('ss', second);
				}}
				else if(dateFormat.includes('s'))
				{{
					result = result.replace('s', second);
				}}
				
				return result;
			}}

			function cropText(text, maxLength){{
				if(text.length > maxLength){{
					return text.substring(0, maxLength-1) + '...';
				}}
				else{{
					return text;
				}}
			}}

			function setTooltipPositions(posX) {{
				d3.select('.mouse-line').attr('d', 'M' + posX + ',' + height + ' ' + posX + ',' + 0);
				
				var el = document.getElementsByClassName('mouse-line-text')[0];
				
				var l = d3.select('.mouse-line-text');
				var b = d3.select('.mouse-line-box');

				var currentY = 0;
				
				var xDate = xs[0].invert(posX);
				var date = new Date(xDate)

				l.text('00/00/0000 00:00:00');
				var maxWidth = el.getBBox().width;
				var dateWidth = el.getBBox().width;

				var dateFormat = '{DateUtils.DateTimeFormat}';
				
				//l.text(date.getDate().toLocaleString(undefined, {{minimumIntegerDigits: 2}}) + '/' + (date.getMonth() + 1).toLocaleString(undefined, {{minimumIntegerDigits: 2}}) + '/' + date.getFullYear() + ' ' + date.getHours().toLocaleString(undefined, {{minimumIntegerDigits: 2}}) + ':' + date.getMinutes().toLocaleString(undefined, {{minimumIntegerDigits: 2}}) + ':' + date.getSeconds().toLocaleString(undefined, {{minimumIntegerDigits: 2}}));
				l.text(formatDate(date, dateFormat));

				currentY += el.getBBox().height;
				l.attr('x', '5').attr('y', currentY);
				currentY += 5;
				
				focus.selectAll('.graph-circles').attr('transform', function(d, i) {{
					var bisect = d3.bisector(function(d) {{ return d.x; }}).right;
					var	idx = bisect(source[i].source, xDate);
					idx = Math.min(idx,source[i].source.length-1);
					var targetX = xs[0](source[i].source[idx].x);

					if((targetX - posX) > posX - xs[0](source[i].source[Math.max(0,idx-1)].x)){{
						idx = Math.max(0,--idx)
						targetX = xs[0](source[i].source[idx].x);
					}}
					
					var circle = d3.select(this);
					if(source[i].source[idx].y == null){{
						circle.style('opacity', '0');
						return;
					}}
					circle.style('opacity', '1');
					return 'translate(' + targetX + ',' + ys[i][0](source[i].source[idx].y) +')';
				}});

				focus.selectAll('.selected-line').attr('transform', function(d, i) {{
					var bisect = d3.bisector(function(d) {{ return d.x; }}).right;
					var	idx = bisect(source[i].source, xDate);
					idx = Math.min(idx,source[i].source.length-1);
					var targetX = xs[0](source[i].source[idx].x);

					if((targetX - posX) > posX - xs[0](source[i].source[Math.max(0,idx-1)].x)){{
						idx = Math.max(0,--idx)
						targetX = xs[0](source[i].source[idx].x);
					}}
					
					var text = d3.select(this).select('.selected-text');
					var circle = d3.select(this).select('.selected-circles');
					var textValue = d3.select(this).select('.text-value');
					var circleBool = d3.select(this).select('.circle-bool');

					if(source[i].source[idx].y == null){{
						text.style('opacity', '0');
						textValue.style('opacity', '0');
						circle.style('opacity', '0');
						circleBool.style('opacity', '0');
						return;
					}}
					text.style('opacity', '1');
					textValue.style('opacity', '1');
					circle.style('opacity', '1');

					text.text(cropText(source[i].name, 17));

					switch (source[i].state) {{
						case '0':
							circleBool.style('opacity', '1');
							if(source[i].source[idx].y.toFixed(0) == '0'){{
								circleBool.style('fill', 'none');
							}}
							else{{
								circleBool.style('fill', 'green');
							}}
							break;
						case '1':
							textValue.text(source[i].source[idx].y.toFixed(0) + ' ' + source[i].uom);
							break;
						case '2':
							textValue.text(source[i].source[idx].y.toFixed(1) + ' ' + source[i].uom);
							break;
					}}

					var textBounds = document.getElementsByClassName('selected-text')[i].getBBox();
					var textValueBounds = document.getElementsByClassName('text-value')[i].getBBox();
					var circleBoolBounds = document.getElementsByClassName('circle-bool')[i].getBBox();
					var circleBounds = document.getElementsByClassName('selected-circles')[i].getBBox();
					currentY += textBounds.height;
					maxWidth = Math.max(textBounds.width + textValueBounds.width + circleBoolBounds.width + 15 + circleBounds.width, dateWidth + textValueBounds.width + 10,  maxWidth);
					circle.attr('transform', 'translate(5,' + (-textBounds.height + (textBounds.height-circleBounds.height)/2) +')');
					text.attr('transform', 'translate(' + (circleBounds.width + 5) + ',' + -circleBounds.height +')');
					currentY += 5;
					return 'translate(5,' + currentY +')';
				}});

				var boxX = 5;
				if(posX < width / 2) {{
					boxX = width - maxWidth - 15;
				}}

				b.attr('width', maxWidth + 10).attr('height', currentY);
				d3.select('.detail-container').attr('transform', 'translate(' + boxX + ',5)');
			}}
			
			initialize();

			createChart();

			// set initial zoom to 5 min
			var scale = {dt.TotalMinutes.ToString(CultureInfo.InvariantCulture)}/5;
			d3.select(document.getElementById('container1')).call(zoom.transform, d3.zoomIdentity.scale(scale).translate(-width * (1 - 1/scale), 0));

			loadCompleted=true;
			
			function measure(el, fn) {{
				var pV = el.style.visibility, 
					pP = el.style.position;
					
				el.style.visibility = 'hidden';
				el.style.position = 'absolute';
				
				document.body.appendChild(el);
				var result = fn(el);
				el.parentNode.removeChild(el);
				
				el.style.visibility = pV;
				el.style.position = pP;
				return result;
			}}
			
			function initialize() {{

				{source}

				{areaSourceString}

				createLegend();
				
				var div1 = document.createElement('div');
				var div2 = document.createElement('div');
				var div3 = document.createElement('div');
				var extent = d3.extent(source.map(function(s){{return s.source}}).flat(), function(d) {{ return d.y; }});
				if(extent[0] == 'undefined' || extent[0] == null)
				{{
					extent[0]=0;
				}}
				if(extent[1] == 'undefined' || extent[1] == null)
				{{
					extent[1]=999;
				}}
				div1.innerHTML = '<a>' + extent[0].toFixed(1) + '</a>';
				div2.innerHTML = '<a>' + extent[1].toFixed(1) + '</a>';
				div3.innerHTML = '<a>abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ</a>';
				var rightMargin = Math.max(measure(div1, function(el){{return el.offsetWidth}}),measure(div2, function(el){{return el.offsetWidth}}))+15;
				var bottomMargin = measure(div3, function(el){{return el.offsetHeight}})+25;
				
				margin = {{top: 20, right: rightMargin, bottom: bottomMargin, left: 20}};
				width = document.body.clientWidth - margin.left - margin.right;
				height2 = margin.bottom * 1;
				
				svg1.attr('width', document.body.clientWidth);
					
				svg2.attr('width', document.body.clientWidth)
					.attr('height', height2 + margin.top + margin.bottom)
					.attr('transform', 'translate(0,' + (height2 - margin.bottom - 20) + ')');

				var legend = document.getElementById('legend');
				var con1 = document.getElementById('container1');
				var con11 = document.getElementById('container11');
				var con2 = document.getElementById('container2');
				
				con11.style.height = con1.style.height = (con1.parentElement.offsetHeight - legend.offsetHeight - con2.offsetHeight) + 'px';
					
				height = document.getElementById('timeseries1').parentNode.parentNode.offsetHeight - margin.top - margin.bottom;
				
				xs = [d3.scaleTime().range([0, width]),d3.scaleTime().range([0, width])];
				
				for(var i = 0; i < source.length; i++){{
					ys[i] = [d3.scaleLinear().range([height, 0]),d3.scaleLinear().range([height2, 0])];
				}}

				for(var i = 0; i < sourceStripe.length; i++){{
					ays[i] = d3.scaleLinear().range([height, 0]);
				}}

				function monthDayFormat(lang)
				{{
					var format = 'DD MMM';
					if(lang == 'en' 
						|| lang == 'es-us'
						|| lang == 'ja' 
						|| lang == 'si' 
						|| lang == 'zn-cn'
						|| lang == 'zn-hk'	
						|| lang == 'zn-tw')
					{{
						format = 'MMM DD';
					}}
					return format;
				}}
	
				function yearMonthFormat(lang)
				{{
					var format = 'MMM YYYY';
					if(lang == 'ja' 
						|| lang == 'si' 
						|| lang == 'zn-cn'
						|| lang == 'zn-hk'	
						|| lang == 'zn-tw')
					{{
						format = 'YYYY MMM';
					}}
					return format;
				}}

				var actualCulture = '{DateUtils.ISOLanguage}';

				function multiFormat(date) {{
					return d3.timeMinute(date) < date ? moment(date).locale(actualCulture).format('LTS')
						: d3.timeHour(date) < date ? moment(date).locale(actualCulture).format('LT')
						: d3.timeDay(date) < date ? moment(date).locale(actualCulture).format('LT')
						: d3.timeMonth(date) < date ? moment(date).locale(actualCulture).format(monthDayFormat(actualCulture))
						: d3.timeYear(date) < date ? moment(date).locale(actualCulture).format(yearMonthFormat(actualCulture))
						: moment(date).locale(actualCulture).format('YYYY');
				}}
					
				for (var i = 0; i < xs.length; i++) {{
					xAxiss[i] = d3.axisBottom(xs[i]).tickFormat(multiFormat).ticks(4);
				}}
				
				xAxiss[0].tickSize(-height);
				
				for (var i = 0; i < ys.length; i++) {{
					yAxiss[i] = d3.axisRight(ys[i][0]).tickSize(-width);
				}}
				
				brush.extent([[0, 0], [width, height2]])
					.on('brush end', brushed);
				
				zoom.scaleExtent([1, {zoomParameter.ToString(CultureInfo.InvariantCulture)}])
					.translateExtent([[0, 0], [width, height]])
					.extent([[0, 0], [width, height]])
					.on('zoom', zoomed);				

				{line}

				{area}
			}}
			
			function createChart() {{
				svg1.append('defs').append('clipPath')
					.attr('id', 'clip1')
					.append('rect')
					.attr('width', width)
					.attr('height', height);
					
				svg2.append('defs').append('clipPath')
                    .attr('id', 'clip2')
                    .append('rect')
                    .attr('width', width)
                    .attr('height', height2);
				
				focus = svg1.append('g')
					.attr('class', 'focus')
					.attr('transform', 'translate(' + margin.left + ',' + margin.top + ')');
				
				context = svg2.append('g')
					.attr('class', 'context')
					.attr('transform', 'translate(' + margin.left + ',' + margin.top + ')');
				
				tsExtent = d3.extent(source.map(function(s){{return s.source}}).flat(), function(d) {{ return d.x; }});

				xs[0].domain([new Date(tsExtent[0]),new Date(tsExtent[1])]);
				xs[1].domain(xs[0].domain());
				
				for(var i = 0; i< source.length; i++){{
					ys[i][0].domain([source[i].min,source[i].max]);
					ys[i][1].domain(ys[i][0].domain());
				}}

				for(var i = 0; i< sourceStripe.length; i++){{
					ays[i].domain([sourceStripe[i].min,sourceStripe[i].max]);
				}}
				
				focus.append('g')
					.attr('class', 'axis axis--x')
					.attr('transform', 'translate(0,' + height + ')')
					.call(xAxiss[0])
					.selectAll('text')   
                        .style('text-anchor', 'end')
                        .attr('transform', 'rotate(-30)')
						.style('font-size', '12px');
				
				context.append('g')
					.attr('class', 'axis axis--x')
					.attr('transform', 'translate(0,' + height2 + ')')
					.call(xAxiss[1])
					.selectAll('text')   
                        .style('text-anchor', 'end')
                        .attr('transform', 'rotate(-30)')
						.style('font-size', '12px');

				for(var i = 0; i < source.length; i++){{
					focus.append('g')
						.attr('class', 'axis axis--y axisy' + i)
						.attr('transform', 'translate(' + (width) + ',0)')
						.call(yAxiss[i]);
				}}
				
				for (var i = 0; i < source.length; i++) {{
					focus.append('path')
						.datum(source[i].source)
						.attr('class', 'line n' + i)
						.style('stroke', source[i].color)
						.style('fill', source[i].fill)
						.attr('d', lines[i]);
						
					context.append('path')
						.datum(source[i].source)
						.attr('class', 'line n' + i)
						.style('stroke', source[i].color)
						.style('fill', source[i].fill)
						.attr('d', brushLines[i]);
				}}

				for (var i = 0; i < sourceStripe.length; i++) {{
					focus.append('path')
						.datum(sourceStripe[i].source)
						.attr('class', 'area na' + i)
						.style('stroke', sourceStripe[i].color)
						.style('fill', sourceStripe[i].fill)
						.attr('d', areas[i]);
				}}

				focus.append('path') // this is the black vertical line to follow mouse
					.attr('class', 'mouse-line')
					.style('stroke', '#777')
					.style('stroke-width', '1px')
					.style('opacity', '0');

				var detailContainer = focus.append('g') 
					.attr('class', 'detail-container');
					
				detailContainer.append('rect') 
					.attr('class', 'mouse-line-box')
					.attr('rx', '5')
					.attr('ry', '5')
					.attr('height', height / 2 - 10)
					.style('fill', '#CCC')
					.style('stroke-width', '0px')
					.style('opacity', '0');
					
				detailContainer.append('text')
					.attr('class', 'mouse-line-text')
					.style('fill', '#777')
					.style('font-size', '9pt')
					.style('opacity', '0');

				for (var i = 0; i < source.length; i++) {{					
					focus.append('circle')
						.attr('class', 'graph-circles')
						.attr('r', 2)
						.style('stroke', source[i].color)
						.style('fill', source[i].color)
						.style('stroke-width', '1px')
						.style('opacity', '0');

					var selectedLine = detailContainer.append('g')
						.attr('class', 'selected-line');

					selectedLine.append('circle')
						.attr('class', 'selected-circles')
						.attr('r', 5)
						.style('stroke', source[i].color)
						.style('fill', source[i].color)
						.style('stroke-width', 0.5)
						.style('opacity', '0');

					selectedLine.append('text')
						.attr('class', 'selected-text')
						.style('fill', '#777')
						.style('alignment-baseline', 'middle')
						.style('font-size', '9pt')
						.style('opacity', '0');

					selectedLine.append('text')
						.attr('class', 'text-value')
						.attr('x', '140')
						.attr('y', '-5')							
						.attr('text-anchor', 'middle')
						.style('fill', '#777')
						.style('font-size', '9pt')
						.style('opacity', '0');

					selectedLine.append('circle')
						.attr('class', 'circle-bool')
						.attr('cx', 140)
						.attr('cy', -10)
						.attr('r', 5)
						.attr('stroke-width', 0.5)
						.attr('stroke', '#777')
						.style('fill', 'none')
						.style('opacity', '0');
				}}
				
				selectLineByIndex(0);
				selectAxisYbyIndex(0);
				
				context.append('g')
					.attr('class', 'brush')
					.call(brush)
					.call(brush.move, xs[0].range());

				// removes handle to resize the brush
				d3.selectAll('.brush>.handle').remove();
				// removes crosshair cursor
				d3.selectAll('.brush>.overlay').remove();

				d3.select(document.getElementById('container1')).attr('transform', 'translate(' + margin.left + ',' + margin.top + ')').call(zoom);

				document.getElementById('container11').addEventListener('touchstart', touchstart);
				document.getElementById('container11').addEventListener('touchmove', touchmove);
				document.getElementById('container11').addEventListener('touchend', touchend);
			}}
			
			function createLegend() {{
				var n = 2;
				var table = d3.select('#legend');
				table.html('');
				for (var i = 0 ; i < source.length/n ; i++) {{
					var row = table.append('tr');
					for(var j = 0 ; j<n && i*n+j < source.length ; j++) {{
						var element = row.append('td')
							.style('width', (100/n) + '%')
							.style('white-space','nowrap')
							.style('text-overflow','ellipsis')
							.style('overflow','hidden')
							.style('padding-top','5px')
							.style('max-width','1px');

						element.append('svg')
							.attr('width', 12)
							.attr('height', 12)
							.append('circle')
								.attr('r', 5)
								.attr('cx', 6)
								.attr('cy', 6)
								.style('stroke', source[i*n+j].color)
								.style('stroke-width', 0.5)
								.style('fill', source[i*n+j].color);
						
						element.append('a')
							.style('color', '#777')
							.style('padding-left','5px')
							.text(source[i*n+j].name);

						element.node().addEventListener('click', function(event) {{
							var t = event.target;
							while(t.tagName != 'TD') {{
								t = t.parentNode;
							}}
							var p1 = t.parentNode;
							var p2 = p1.parentNode;

							var indexI = Array.prototype.indexOf.call(p2.children, p1);
							var indexJ = Array.prototype.indexOf.call(p1.children, t);
							var index = indexI*n+indexJ;
							
							selectAxisYbyIndex(index);
							selectLineByIndex(index);
						}});
					}}
				}}
			}}

			function selectLineByIndex(position){{
				focus.selectAll('.line').style('stroke-width', 1);
				var selected = focus.select('.n' + position);
				selected.style('stroke-width', 2);
				selected.raise();

				selected = focus.select('.mouse-line');
				selected.raise();

				selected = focus.select('.detail-container');
				selected.raise();
			}}
			
			function selectAxisYbyIndex(position){{
				focus.selectAll('.axis--y')
					.style('opacity', '0');
				
				focus.select('.axisy'+position)
					.style('opacity', '1');
			}}
			
			function brushed() {{
				if (d3.event.sourceEvent && d3.event.sourceEvent.type === 'zoom') return; // ignore brush-by-zoom
				var s = d3.event.selection || xs[1].range();
				xs[0].domain(s.map(xs[1].invert, xs[1]));
				
				for(var i = 0; i< source.length; i++){{
					focus.select('.line' + i).attr('d', lines[i]);
					focus.select('.axisy'+ i).call(yAxiss[i]);
				}}

				for(var i = 0; i< sourceStripe.length; i++){{
					focus.select('.area' + i).attr('d', areas[i]);
					focus.select('.axisy'+ i).call(yAxiss[i]);
				}}
				
				focus.select('.axis--x').call(xAxiss[0]);
				d3.select(document.getElementById('container1')).call(zoom.transform, d3.zoomIdentity
					.scale(width / (s[1] - s[0]))
					.translate(-s[0], 0));
			}}
			
			function zoomed() {{
				//if (d3.event.sourceEvent && d3.event.sourceEvent.type === 'brush') return; // ignore zoom-by-brush
				zoomTrans = d3.event.transform;
				xs[0].domain(zoomTrans.rescaleX(xs[1]).domain());
				
				lastMinX = Math.max(xs[0].range().map(zoomTrans.invertX, zoomTrans)[0]/width,0);
				lastMaxX = Math.min(xs[0].range().map(zoomTrans.invertX, zoomTrans)[1]/width,1);
				lastZoomFactor = zoomTrans.k;
				
				for(var i =0; i< source.length;i++){{
					focus.select('.n' + i).datum(source[i].source).attr('d', lines[i]);
					focus.select('.axisy'+ i).call(yAxiss[i]);
				}}

				for(var i = 0; i< sourceStripe.length;i++){{
					focus.select('.na' + i).datum(sourceStripe[i].source).attr('d', areas[i]);
				}}
				
				focus.select('.axis--x').call(xAxiss[0])
				.selectAll('text')   
                        .style('text-anchor', 'end')
                        .attr('transform', 'rotate(-30)')
						.style('font-size', '12px');
				context.select('.brush').call(brush.move, xs[0].range().map(zoomTrans.invertX, zoomTrans));
			}}

			function largestTriangleThreeBucket(data, threshold, minX, maxX, minVal, deltaX) {{
				var floor = Math.floor, ceil = Math.ceil, abs = Math.abs;
								  
				var dataLength = data.length;
                var a = 0,  // Initially a is the first point in the triangle
                maxAreaPoint,
                maxArea,
                area,
                nextA;

                var minIndex = a;
                var maxIndex = dataLength - 1;

                for(var i = 0; i < dataLength; i++) {{
                    if(data[i].x < (minVal + floor(deltaX * minX))){{
                        minIndex = i;
                    }}

                    if(data[dataLength - i - 1].x >= (minVal + ceil(deltaX * maxX))){{
                        maxIndex = dataLength - i - 1;
                    }}
                }}

                a = minIndex;

				if (threshold >= (maxIndex-minIndex) || threshold === 0) {{
					var tmp = data.slice(minIndex,maxIndex + 1); // Nothing to do
					return tmp;
				}}
				
				var sampled = [], sampledIndex = 0;
				
				// Bucket size. Leave room for start and end data points
				var every = (maxIndex-minIndex-2) / (threshold - 2);				
                
				
				sampled[ sampledIndex ] = data[ a ]; // Always add the first point
				
				for (var i = 0; i < threshold - 2; i++) {{
					
					// Calculate point average for next bucket (containing c)
					var avgX = 0,
					avgY = 0,
					avgRangeStart = floor( minIndex + ( i + 1 ) * every ) + 1,
					avgRangeEnd = floor( minIndex + ( i + 2 ) * every ) + 1;
					avgRangeEnd = avgRangeEnd < dataLength ? avgRangeEnd : dataLength;
					
					var avgRangeLength = avgRangeEnd - avgRangeStart;
					
					for ( ; avgRangeStart<avgRangeEnd; avgRangeStart++ ) {{
						avgX += data[ avgRangeStart ].x * 1; // * 1 enforces Number (value may be Date)
						avgY += data[ avgRangeStart ].y;
					}}
					
					avgX /= avgRangeLength;
					avgY /= avgRangeLength;
					
					// Get the range for this bucket
					var rangeOffs = minIndex + floor( (i + 0) * every ) + 1,
					rangeTo = Math.min(minIndex + floor( (i + 1) * every ) + 1, maxIndex);
					
					// Point a
					var pointAX = data[ a ].x * 1, // enforce Number (value may be Date)
					pointAY = data[ a ].y;
					
					maxArea = area = -1;
					
					for ( ; rangeOffs < rangeTo; rangeOffs++ ) {{
                        
						// Calculate triangle area over three buckets
						area = abs( ( pointAX - avgX ) * ( data[ rangeOffs ].y - pointAY ) - ( pointAX - data[ rangeOffs ].x ) * ( avgY - pointAY )) * 0.5;
						
						if ( area > maxArea ) {{
							maxArea = area;
							maxAreaPoint = data[ rangeOffs ];
							nextA = rangeOffs; // Next a is this b
						}}
					}}
					
					sampled[ ++sampledIndex ] = maxAreaPoint; // Pick this point from the bucket
					a = nextA; // This a is the next a (chosen b)
				}}
				
				sampled[ ++sampledIndex ] = data[ maxIndex ]; // Always add last
				
				return sampled;
			}}
		</script>
	</body>
</html>
";
                                    // The page is assigned on the UI thread. BaseUrl comes from
                                    // the resolved IBaseUrl service; the page's relative script
                                    // and font URLs resolve against it, and a missing service
                                    // leaves it null.
                                    IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(() =>
                                    {
                                        // Replacing Source reloads the WebView, so all page state
                                        // is rebuilt. On load, initialize() sizes the chart. The
                                        // right margin fits the wider of the data's min and max
                                        // printed with one decimal, using 0 and 999 when there is
                                        // no value. The bottom margin fits one text line plus 25
                                        // px, and the focus area gets the height left after the
                                        // legend and context strip. createLegend() lays series out
                                        // two per row; tapping row r, column c selects series
                                        // 2r+c, which thickens its line and shows only its y-axis.
                                        ChartLive.Source = new HtmlWebViewSource
                                        {
                                            BaseUrl = IoC.Instance.Resolve<IBaseUrl>()?.Get(),
                                            Html = html
                                        };
                                    });

                                    // From now on, LiveSeriesList changes take the update-script
                                    // path. The flag is set right after the load is scheduled, so
                                    // an update that reaches the page before loadCompleted is true
                                    // is skipped by the script's own guard.
                                    ViewModel.RefreshLiveScript = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Failures are only written to debug output; the chart keeps
                                // whatever content it had before.
                                System.Diagnostics.Debug.WriteLine(ex);
                            }
                        }
                        break;
                    // Log data changed. Unlike the live chart there is no incremental path, so
                    // every change builds and loads a full log page.
                    case nameof(ViewModel.LogSeriesList):
                        {
                            // Same guard as in the live case, for a cleared or foreign binding
                            // context.
                            if (ViewModel == null)
                                return;

                            try
                            {
                                // Same serialisation as the live branch, applied to the log series
                                // and their bands.
                                var source = GetSourceString(ViewModel.LogSeriesList);
                                var areaSourceString = GetAreaSourceString(ViewModel.LogAreaSeriesList ?? new System.Collections.Generic.List<SerieViewModel>());
                                var line = GetLineString(ViewModel.LogSeriesList);
                                // GetAreaString needs a non-null list, hence the empty fallback.
                                var area = GetAreaString(ViewModel.LogAreaSeriesList ?? new System.Collections.Generic.List<SerieViewModel>());
                                // Target number of samples across the chart at maximum zoom.
                                var timeWindowMins = 10;
                                int zoomParameter;
                                try
                                {
                                    // Upper zoom limit from the longest series: its sample count
                                    // divided by 10 and truncated to an int, so full zoom shows
                                    // about ten of that series' samples across the width. For
                                    // example, 1440 samples give 144 and 25 give 2. An empty list
                                    // makes Max throw, and so does a null list; the catch handles
                                    // both.
                                    zoomParameter = (int)(ViewModel.LogSeriesList.Max(s => s.Source.Count) / timeWindowMins);
                                }
                                catch
                                {
                                    // With a limit of 1 the scale extent becomes [1, 1], so the
                                    // chart cannot zoom in beyond the full view.
                                    zoomParameter = 1;
                                }

                                // Sorted sample times across all log series, or null when the list
                                // itself is null.
                                var ts = ViewModel.LogSeriesList?.SelectMany(s => s.Source).Select(s => s.Date).OrderBy(s => s).ToList();
                                // Stays zero when there is no data, so the page's initial scale
                                // falls back to 1.
                                TimeSpan dt = TimeSpan.Zero;

                                try
                                {
                                    // On an empty list LastOrDefault returns default(DateTime),
                                    // which equals DateTime.MinValue; the ?? fallback only covers
                                    // a null list, so both cases give a zero span. The page's
                                    // initial scale is max(dt.TotalDays, 1). Three days of data
                                    // give 3, and the right-pinned transform then shows the last
                                    // day; less than a day gives 1, which shows the whole span.
                                    dt = (ts?.LastOrDefault() ?? DateTime.MinValue) - (ts?.FirstOrDefault() ?? DateTime.MinValue);
                                }
                                catch
                                {
                                    // Keeps the span at zero if computing it fails.
                                    dt = TimeSpan.Zero;
                                }

                                // Log chart page. Unlike the live page, each series is thinned
                                // with largestTriangleThreeBucket before drawing. The visible part
                                // of the data, located from lastMinX and lastMaxX as fractions of
                                // the span from tsExtent[0], is split into threshold-2 buckets.
                                // From each bucket it keeps the point forming the largest triangle
                                // with the previously kept point and the next bucket's average,
                                // plus the first and last points. With threshold width*0.5, a 400
                                // px chart keeps 200 of 5000 samples. A range with no more points
                                // than the threshold is returned unchanged. zoomed() re-samples
                                // lines and bands on every zoom step.
                                var html = $@"
<!DOCTYPE html>
<meta charset='utf-8'>
<meta name='viewport' content='width=device-width, initial-scale=1'>
<html>
	<style>

        @font-face {{
            font-family: 'Roboto';
            src: url('Roboto-Regular.ttf')
        }}
			
		* {{
			margin: 0;
			padding: 0;
			font-size: 10pt;
			font-family: 'Roboto';
		}}
		
		.axis line{{
			stroke: lightgrey;
			stroke-opacity: 0.7;
			shape-rendering: crispEdges;
		}}

		.axis path{{
			stroke: lightgrey;
			stroke-opacity: 0.7;
			shape-rendering: crispEdges;
		}}

		.axis text{{
			fill: #777;
		}}
		
		.focus path{{
			clip-path: url(#clip1);
			fill: none;
			stroke-width: 1;
		}}
		
		.context path{{
			clip-path: url(#clip2);
			fill: none;
			stroke-width: 1;
		}}
		
		.zoom {{
			cursor: move;
			fill: none;
			pointer-events: all;
		}}
		
		.legend {{
			overflow: auto;
			white-space: nowrap;
		}}

		.selection {{
			stroke-width: 0px;
			fill:#7777;
		}}
		
		.a {{
			display: inline;
		}}
		
		.circle:before {{
			display: inline;
			content: ' \25CF ';
		}}
		
		::-webkit-scrollbar {{ 
			display: none; 
		}}
		
		*{{
			scrollbar-width: none;
            -webkit-user-select: none;  /* Chrome all / Safari all */
            -moz-user-select: none;     /* Firefox all */
		}}
		
	</style>
	<body>
		<div style='height:100vh;width:100vw'>
			<div id='container1' style='width:100%;height:100%'><div style='height:100%' id='container11'><svg height='100%' id='timeseries1'></svg></div></div>
			<div id='container2' style='width:100%'><svg id='timeseries2'></svg></div>
			<table id='legend' style='width:90%;padding:0.5cm;'></table>
		</div>
		<script src='d3.v5.js'></script>
		<script src='moment-with-locales.js'></script>
		<script>
		
			var source = [];
			var sourceStripe = [];
			var lines = [];
			var areas = [];
			var brushLines = [];
			var xs = [];
			var ys = [];
			var ays = [];
			var xAxiss = [];
			var yAxiss = [];
			var tsExtent = [];
			var margin = {{top: 0, right: 0, bottom: 0, left: 0}};
			var width = 0;
			var height = 0;
			var height2 = 0;
			var svg1 = d3.select('#timeseries1');
			var svg2 = d3.select('#timeseries2');
			var focus = null; 
			var context = null;
			var brush = d3.brushX();
			var zoom = d3.zoom();
			var zoomTrans = d3.zoomIdentity;
			var lastZoomFactor = 1;
			var lastMinX = 0;
			var lastMaxX = 1;	

			var onlongtouch; 
			var timer;
			var touchduration = 500; //length of time we want the user to touch before we do something
			var isLongPress;

			var loadCompleted=false;

			function touchstart(event) {{
				isLongPress = false;
				clearTimeout(timer);
				timer = setTimeout(onlongtouch, touchduration, event); 
			}}

			function touchmove(event) {{
				if(isLongPress == false) {{
					if (timer)
						clearTimeout(timer);
				}} else {{
					var lineX = (event.touches[0].pageX - margin.left);
					setTooltipPositions(lineX);
				}}
			}}

			function touchend(event) {{
				if (timer)
					clearTimeout(timer);
				
				d3.select(document.getElementById('container1')).call(zoom);
				d3.select('.mouse-line').style('opacity', '0');
				d3.select('.mouse-line-box').style('opacity', '0');
				d3.select('.mouse-line-text').style('opacity', '0');
				d3.selectAll('.graph-circles').style('opacity', '0');
				d3.selectAll('.selected-circles').style('opacity', '0');
				d3.selectAll('.selected-text').style('opacity', '0');
				d3.selectAll('.text-value').style('opacity', '0');
				d3.selectAll('.circle-bool').style('opacity', '0');
			}}

			onlongtouch = function(event) {{
				isLongPress = true;
				d3.select(document.getElementById('container1')).on('.zoom', null);
				var lineX = (event.touches[0].pageX - margin.left);
				setTooltipPositions(lineX);
				d3.select('.mouse-line').style('opacity', '1');
				d3.select('.mouse-line-box').style('opacity', '0.9');
				d3.select('.mouse-line-text').style('opacity', '1');
			}}

			function formatDate(date,dateFormat)
			{{
				var result = dateFormat;
		
				var day = date.getDate().toString();
				var month = (date.getMonth() + 1).toString();
				var year = date.getFullYear().toString();
		
				var hour = date.getHours();
				var minute = date.getMinutes().toString();
				var second = date.getSeconds().toString();
		
				if(dateFormat.includes('dd'))
				{{
					if(day < 10)
					{{
						day = '0' + day;
					}}
					result = result.replace('dd', day);
				}}
				else if(dateFormat.includes('d'))
				{{
					result = result.replace('d', day);
				}}
		
				if(dateFormat.includes('MM'))		
				{{
					if(month < 10)
					{{
						month = '0' + month;
					}}
					result = result.replace('MM', month);
				}}
				else if(dateFormat.includes('M'))
				{{
					result = result.replace('M', month);
				}}
		
				if(dateFormat.includes('yyyy'))		
				{{
					result = result.replace('yyyy', year);
				}}
				else if(dateFormat.includes('yy'))
				{{
					result = result.replace('yy', year.substring(2,4));
				}}
				else if(dateFormat.includes('y'))
				{{
					result = result.replace('y', year.substring(3,4));
				}}
		
				if(dateFormat.includes('tt'))		
				{{	
					var ampm = (hour >= 12) ? 'PM' : 'AM';
					result = result.replace('tt', ampm);
				}}

				if (dateFormat.includes('HH'))		
				{{
					if(hour < 10)
					{{
						hour = '0' + hour;
					}}
					result = result.replace('HH', hour);
				}}
				else if(dateFormat.includes('H'))
				{{
					result = result.replace('H', hour);
				}}
		
				if(dateFormat.includes('hh'))		
				{{
					hour = (hour+11) % 12 + 1;
					var tmp = '0';
					if(hour < 10)
					{{
						tmp += hour.toString();
					}}
					else
					{{
						tmp = hour.toString();
					}}
					result = result.replace('hh', tmp);
				}}
				else if(dateFormat.includes('h'))
				{{
					hour = (hour+11) % 12 + 1;
					result = result.replace('h', hour.toString());
				}}
		
				if(dateFormat.includes('mm'))		
				{{
					if(minute < 10)
					{{
						minute = '0' + minute;
					}}
					result = result.replace('mm', minute);
				}}
				else if(dateFormat.includes('m'))
				{{
					result = result.replace('m', minute);
				}}
		
				if(dateFormat.includes('ss'))		
				{{
					if(second < 10)
					{{
						second = '0' + second;
					}}
					result = result.replace('ss', second);
				}}
				else if(dateFormat.includes('s'))
				{{
					result = result.replace('s', second);
				}}
				
				return result;
			}}

			function cropText(text, maxLength){{
				if(text.length > maxLength){{
					return text.substring(0, maxLength-1) + '...';
				}}
				else{{
					return text;
				}}
			}}

			function setTooltipPositions(posX) {{
				d3.select('.mouse-line').attr('d', 'M' + posX + ',' + height + ' ' + posX + ',' + 0);
				
				var el = document.getElementsByClassName('mouse-line-text')[0];
				
				var l = d3.select('.mouse-line-text');
				var b = d3.select('.mouse-line-box');

				var currentY = 0;
				
				var xDate = xs[0].invert(posX);
				var date = new Date(xDate)

				l.text('00/00/0000 00:00:00');
				var maxWidth = el.getBBox().width;
				var dateWidth = el.getBBox().width;

				var dateFormat = '{DateUtils.DateTimeFormat}';
				
				//l.text(date.getDate().toLocaleString(undefined, {{minimumIntegerDigits: 2}}) + '/' + (date.getMonth() + 1).toLocaleString(undefined, {{minimumIntegerDigits: 2}}) + '/' + date.getFullYear() + ' ' + date.getHours().toLocaleString(undefined, {{minimumIntegerDigits: 2}}) + ':' + date.getMinutes().toLocaleString(undefined, {{minimumIntegerDigits: 2}}) + ':' + date.getSeconds().toLocaleString(undefined, {{minimumIntegerDigits: 2}}));
				l.text(formatDate(date, dateFormat));

				currentY += el.getBBox().height;
				l.attr('x', '5').attr('y', currentY);
				currentY += 5;
				
				focus.selectAll('.graph-circles').attr('transform', function(d, i) {{
					var bisect = d3.bisector(function(d) {{ return d.x; }}).right;
					var	idx = bisect(source[i].source, xDate);
					idx = Math.min(idx,source[i].source.length-1);
					var targetX = xs[0](source[i].source[idx].x);

					if((targetX - posX) > posX - xs[0](source[i].source[Math.max(0,idx-1)].x)){{
						idx = Math.max(0,--idx)
						targetX = xs[0](source[i].source[idx].x);
					}}
					
					var circle = d3.select(this);
					if(source[i].source[idx].y == null){{
						circle.style('opacity', '0');
						return;
					}}
					circle.style('opacity', '1');
					return 'translate(' + targetX + ',' + ys[i][0](source[i].source[idx].y) +')';
				}});

				focus.selectAll('.selected-line').attr('transform', function(d, i) {{
					var bisect = d3.bisector(function(d) {{ return d.x; }}).right;
					var	idx = bisect(source[i].source, xDate);
					idx = Math.min(idx,source[i].source.length-1);
					var targetX = xs[0](source[i].source[idx].x);

					if((targetX - posX) > posX - xs[0](source[i].source[Math.max(0,idx-1)].x)){{
						idx = Math.max(0,--idx)
						targetX = xs[0](source[i].source[idx].x);
					}}
					
					var text = d3.select(this).select('.selected-text');
					var circle = d3.select(this).select('.selected-circles');
					var textValue = d3.select(this).select('.text-value');
					var circleBool = d3.select(this).select('.circle-bool');

					if(source[i].source[idx].y == null){{
						text.style('opacity', '0');
						textValue.style('opacity', '0');
						circle.style('opacity', '0');
						circleBool.style('opacity', '0');
						return;
					}}
					text.style('opacity', '1');
					textValue.style('opacity', '1');
					circle.style('opacity', '1');

					text.text(cropText(source[i].name, 17));

					switch (source[i].state) {{
						case '0':
							circleBool.style('opacity', '1');
							if(source[i].source[idx].y.toFixed(0) == '0'){{
								circleBool.style('fill', 'none');
							}}
							else{{
								circleBool.style('fill', 'green');
							}}
							break;
						case '1':
							textValue.text(source[i].source[idx].y.toFixed(0) + ' ' + source[i].uom);
							break;
						case '2':
							textValue.text(source[i].source[idx].y.toFixed(1) + ' ' + source[i].uom);
							break;
					}}

					var textBounds = document.getElementsByClassName('selected-text')[i].getBBox();
					var textValueBounds = document.getElementsByClassName('text-value')[i].getBBox();
					var circleBoolBounds = document.getElementsByClassName('circle-bool')[i].getBBox();
					var circleBounds = document.getElementsByClassName('selected-circles')[i].getBBox();
					currentY += textBounds.height;
					maxWidth = Math.max(textBounds.width + textValueBounds.width + circleBoolBounds.width + 15 + circleBounds.width, dateWidth + textValueBounds.width + 10,  maxWidth);
					circle.attr('transform', 'translate(5,' + (-textBounds.height + (textBounds.height-circleBounds.height)/2) +')');
					text.attr('transform', 'translate(' + (circleBounds.width + 5) + ',' + -circleBounds.height +')');
					currentY += 5;
					return 'translate(5,' + currentY +')';
				}});

				var boxX = 5;
				if(posX < width / 2) {{
					boxX = width - maxWidth - 15;
				}}

				b.attr('width', maxWidth + 10).attr('height', currentY);
				d3.select('.detail-container').attr('transform', 'translate(' + boxX + ',5)');
			}}
			
			initialize();

			createChart();

			// set initial zoom to 1 day
			var scale = {Math.Max((dt.TotalDays / 1d), 1d).ToString(CultureInfo.InvariantCulture)};
			d3.select(document.getElementById('container1')).call(zoom.transform, d3.zoomIdentity.scale(scale).translate(-width * (1 - 1/scale), 0));
			
			function measure(el, fn) {{
				var pV = el.style.visibility, 
					pP = el.style.position;
					
				el.style.visibility = 'hidden';
				el.style.position = 'absolute';
				
				document.body.appendChild(el);
				var result = fn(el);
				el.parentNode.removeChild(el);
				
				el.style.visibility = pV;
				el.style.position = pP;
				return result;
			}}
			
			function initialize() {{

				{source}

				{areaSourceString}

				createLegend();
				
				var div1 = document.createElement('div');
				var div2 = document.createElement('div');
				var div3 = document.createElement('div');
				var extent = d3.extent(source.map(function(s){{return s.source}}).flat(), function(d) {{ return d.y; }});
				if(extent[0] == 'undefined' || extent[0] == null)
				{{
					extent[0]=0;
				}}
				if(extent[1] == 'undefined' || extent[1] == null)
				{{
					extent[1]=999;
				}}
				div1.innerHTML = '<a>' + extent[0].toFixed(1) + '</a>';
				div2.innerHTML = '<a>' + extent[1].toFixed(1) + '</a>';
				div3.innerHTML = '<a>abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ</a>';
				var rightMargin = Math.max(measure(div1, function(el){{return el.offsetWidth}}),measure(div2, function(el){{return el.offsetWidth}}))+15;
				var bottomMargin = measure(div3, function(el){{return el.offsetHeight}})+25;
				
				margin = {{top: 20, right: rightMargin, bottom: bottomMargin, left: 20}};
				width = document.body.clientWidth - margin.left - margin.right;
				height2 = margin.bottom * 1;
				
				svg1.attr('width', document.body.clientWidth);
					
				svg2.attr('width', document.body.clientWidth)
					.attr('height', height2 + margin.top + margin.bottom)
					.attr('transform', 'translate(0,' + (height2 - margin.bottom - 20) + ')');

				var legend = document.getElementById('legend');
				var con1 = document.getElementById('container1');
				var con11 = document.getElementById('container11');
				var con2 = document.getElementById('container2');
				
				con11.style.height = con1.style.height = (con1.parentElement.offsetHeight - legend.offsetHeight - con2.offsetHeight) + 'px';
					
				height = document.getElementById('timeseries1').parentNode.parentNode.offsetHeight - margin.top - margin.bottom;
				
				xs = [d3.scaleTime().range([0, width]),d3.scaleTime().range([0, width])];
				
				for(var i = 0; i < source.length; i++){{
					ys[i] = [d3.scaleLinear().range([height, 0]),d3.scaleLinear().range([height2, 0])];
				}}

				for(var i = 0; i < sourceStripe.length; i++){{
					ays[i] = d3.scaleLinear().range([height, 0]);
				}}

				function monthDayFormat(lang)
				{{
					var format = 'DD MMM';
					if(lang == 'en' 
						|| lang == 'es-us'
						|| lang == 'ja' 
						|| lang == 'si' 
						|| lang == 'zn-cn'
						|| lang == 'zn-hk'	
						|| lang == 'zn-tw')
					{{
						format = 'MMM DD';
					}}
					return format;
				}}
	
				function yearMonthFormat(lang)
				{{
					var format = 'MMM YYYY';
					if(lang == 'ja' 
						|| lang == 'si' 
						|| lang == 'zn-cn'
						|| lang == 'zn-hk'	
						|| lang == 'zn-tw')
					{{
						format = 'YYYY MMM';
					}}
					return format;
				}}

				var actualCulture = '{DateUtils.ISOLanguage}';

				function multiFormat(date) {{
					return d3.timeMinute(date) < date ? moment(date).locale(actualCulture).format('LTS')
						: d3.timeHour(date) < date ? moment(date).locale(actualCulture).format('LT')
						: d3.timeDay(date) < date ? moment(date).locale(actualCulture).format('LT')
						: d3.timeMonth(date) < date ? moment(date).locale(actualCulture).format(monthDayFormat(actualCulture))
						: d3.timeYear(date) < date ? moment(date).locale(actualCulture).format(yearMonthFormat(actualCulture))
						: moment(date).locale(actualCulture).format('YYYY');
				}}
					
				for (var i = 0; i < xs.length; i++) {{
					xAxiss[i] = d3.axisBottom(xs[i]).tickFormat(multiFormat).ticks(4);
				}}
				
				xAxiss[0].tickSize(-height);
				
				for (var i = 0; i < ys.length; i++) {{
					yAxiss[i] = d3.axisRight(ys[i][0]).tickSize(-width);
				}}
				
				brush.extent([[0, 0], [width, height2]])
					.on('brush end', brushed);
				
				zoom.scaleExtent([1, {zoomParameter.ToString()}])
					.translateExtent([[0, 0], [width, height]])
					.extent([[0, 0], [width, height]])
					.on('zoom', zoomed);				

				{line}

				{area}
			}}
			
			function createChart() {{
				svg1.append('defs').append('clipPath')
					.attr('id', 'clip1')
					.append('rect')
					.attr('width', width)
					.attr('height', height);
					
				svg2.append('defs').append('clipPath')
                    .attr('id', 'clip2')
                    .append('rect')
                    .attr('width', width)
                    .attr('height', height2);
				
				focus = svg1.append('g')
					.attr('class', 'focus')
					.attr('transform', 'translate(' + margin.left + ',' + margin.top + ')');
				
				context = svg2.append('g')
					.attr('class', 'context')
					.attr('transform', 'translate(' + margin.left + ',' + margin.top + ')');
				
				tsExtent = d3.extent(source.map(function(s){{return s.source}}).flat(), function(d) {{ return d.x; }});

				xs[0].domain([new Date(tsExtent[0]),new Date(tsExtent[1])]);
				xs[1].domain(xs[0].domain());
				
				for(var i = 0; i< source.length; i++){{
					ys[i][0].domain([source[i].min,source[i].max]);
					ys[i][1].domain(ys[i][0].domain());
				}}

				for(var i = 0; i< sourceStripe.length; i++){{
					ays[i].domain([sourceStripe[i].min,sourceStripe[i].max]);
				}}
				
				focus.append('g')
					.attr('class', 'axis axis--x')
					.attr('transform', 'translate(0,' + height + ')')
					.call(xAxiss[0])
					.selectAll('text')   
                        .style('text-anchor', 'end')
                        .attr('transform', 'rotate(-30)')
						.style('font-size', '12px');
				
				context.append('g')
					.attr('class', 'axis axis--x')
					.attr('transform', 'translate(0,' + height2 + ')')
					.call(xAxiss[1])
					.selectAll('text')   
                        .style('text-anchor', 'end')
                        .attr('transform', 'rotate(-30)')
						.style('font-size', '12px');

				for(var i = 0; i < source.length; i++){{
					focus.append('g')
						.attr('class', 'axis axis--y axisy' + i)
						.attr('transform', 'translate(' + (width) + ',0)')
						.call(yAxiss[i]);
				}}
				
				for (var i = 0; i < source.length; i++) {{
					var downsampled = largestTriangleThreeBucket(source[i].source, width * .5 , 0, 1, tsExtent[0], tsExtent[1] - tsExtent[0]);
					
					focus.append('path')
						.datum(downsampled)
						.attr('class', 'line n' + i)
						.style('stroke', source[i].color)
						.style('fill', source[i].fill)
						.attr('d', lines[i]);
						
					context.append('path')
						.datum(downsampled)
						.attr('class', 'line n' + i)
						.style('stroke', source[i].color)
						.style('fill', source[i].fill)
						.attr('d', brushLines[i]);
				}}

				for (var i = 0; i < sourceStripe.length; i++) {{
					focus.append('path')
						.datum(sourceStripe[i].source)
						.attr('class', 'area na' + i)
						.style('stroke', sourceStripe[i].color)
						.style('fill', sourceStripe[i].fill)
						.attr('d', areas[i]);
				}}

				focus.append('path') // this is the black vertical line to follow mouse
					.attr('class', 'mouse-line')
					.style('stroke', '#777')
					.style('stroke-width', '1px')
					.style('opacity', '0');

				var detailContainer = focus.append('g') 
					.attr('class', 'detail-container');
					
				detailContainer.append('rect') 
					.attr('class', 'mouse-line-box')
					.attr('rx', '5')
					.attr('ry', '5')
					.attr('height', height / 2 - 10)
					.style('fill', '#CCC')
					.style('stroke-width', '0px')
					.style('opacity', '0');
					
				detailContainer.append('text')
					.attr('class', 'mouse-line-text')
					.style('fill', '#777')
					.style('font-size', '9pt')
					.style('opacity', '0');

				for (var i = 0; i < source.length; i++) {{					
					focus.append('circle')
						.attr('class', 'graph-circles')
						.attr('r', 2)
						.style('stroke', source[i].color)
						.style('fill', source[i].color)
						.style('stroke-width', '1px')
						.style('opacity', '0');

					var selectedLine = detailContainer.append('g')
						.attr('class', 'selected-line');

					selectedLine.append('circle')
						.attr('class', 'selected-circles')
						.attr('r', 5)
						.style('stroke', source[i].color)
						.style('fill', source[i].color)
						.style('stroke-width', 0.5)
						.style('opacity', '0');

					selectedLine.append('text')
						.attr('class', 'selected-text')
						.style('fill', '#777')
						.style('alignment-baseline', 'middle')
						.style('font-size', '9pt')
						.style('opacity', '0');

					selectedLine.append('text')
						.attr('class', 'text-value')
						.attr('x', '140')
						.attr('y', '-5')							
						.attr('text-anchor', 'middle')
						.style('fill', '#777')
						.style('font-size', '9pt')
						.style('opacity', '0');

					selectedLine.append('circle')
						.attr('class', 'circle-bool')
						.attr('cx', 140)
						.attr('cy', -10)
						.attr('r', 5)
						.attr('stroke-width', 0.5)
						.attr('stroke', '#777')
						.style('fill', 'none')
						.style('opacity', '0');
				}}
				
				selectLineByIndex(0);
				selectAxisYbyIndex(0);
				
				context.append('g')
					.attr('class', 'brush')
					.call(brush)
					.call(brush.move, xs[0].range());

				// removes handle to resize the brush
				d3.selectAll('.brush>.handle').remove();
				// removes crosshair cursor
				d3.selectAll('.brush>.overlay').remove();

				d3.select(document.getElementById('container1')).attr('transform', 'translate(' + margin.left + ',' + margin.top + ')').call(zoom);

				document.getElementById('container11').addEventListener('touchstart', touchstart);
				document.getElementById('container11').addEventListener('touchmove', touchmove);
				document.getElementById('container11').addEventListener('touchend', touchend);
			}}
			
			function createLegend() {{
				var n = 2;
				var table = d3.select('#legend');
				table.html('');
				for (var i = 0 ; i < source.length/n ; i++) {{
					var row = table.append('tr');
					for(var j = 0 ; j<n && i*n+j < source.length ; j++) {{
						var element = row.append('td')
							.style('width', (100/n) + '%')
							.style('white-space','nowrap')
							.style('text-overflow','ellipsis')
							.style('overflow','hidden')
							.style('padding-top','5px')
							.style('max-width','1px');

						element.append('svg')
							.attr('width', 12)
							.attr('height', 12)
							.append('circle')
								.attr('r', 5)
								.attr('cx', 6)
								.attr('cy', 6)
								.style('stroke', source[i*n+j].color)
								.style('stroke-width', 0.5)
								.style('fill', source[i*n+j].color);
						
						element.append('a')
							.style('color', '#777')
							.style('padding-left','5px')
							.text(source[i*n+j].name);

						element.node().addEventListener('click', function(event) {{
							var t = event.target;
							while(t.tagName != 'TD') {{
								t = t.parentNode;
							}}
							var p1 = t.parentNode;
							var p2 = p1.parentNode;

							var indexI = Array.prototype.indexOf.call(p2.children, p1);
							var indexJ = Array.prototype.indexOf.call(p1.children, t);
							var index = indexI*n+indexJ;
							
							selectAxisYbyIndex(index);
							selectLineByIndex(index);
						}});
					}}
				}}
			}}

			function selectLineByIndex(position){{
				focus.selectAll('.line').style('stroke-width', 1);
				var selected = focus.select('.n' + position);
				selected.style('stroke-width', 2);
				selected.raise();

				selected = focus.select('.mouse-line');
				selected.raise();

				selected = focus.select('.detail-container');
				selected.raise();
			}}
			
			function selectAxisYbyIndex(position){{
				focus.selectAll('.axis--y')
					.style('opacity', '0');
				
				focus.select('.axisy'+position)
					.style('opacity', '1');
			}}
			
			function brushed() {{
				if (d3.event.sourceEvent && d3.event.sourceEvent.type === 'zoom') return; // ignore brush-by-zoom
				var s = d3.event.selection || xs[1].range();
				xs[0].domain(s.map(xs[1].invert, xs[1]));
				
				for(var i = 0; i< source.length; i++){{
					focus.select('.line' + i).attr('d', lines[i]);
					focus.select('.axisy'+ i).call(yAxiss[i]);
				}}

				for(var i = 0; i< sourceStripe.length; i++){{
					focus.select('.area' + i).attr('d', areas[i]);
					focus.select('.axisy'+ i).call(yAxiss[i]);
				}}
				
				focus.select('.axis--x').call(xAxiss[0]);
				d3.select(document.getElementById('container1')).call(zoom.transform, d3.zoomIdentity
					.scale(width / (s[1] - s[0]))
					.translate(-s[0], 0));
			}}
			
			function zoomed() {{
				//if (d3.event.sourceEvent && d3.event.sourceEvent.type === 'brush') return; // ignore zoom-by-brush
				zoomTrans = d3.event.transform;
				xs[0].domain(zoomTrans.rescaleX(xs[1]).domain());
				
				lastMinX = Math.max(xs[0].range().map(zoomTrans.invertX, zoomTrans)[0]/width,0);
				lastMaxX = Math.min(xs[0].range().map(zoomTrans.invertX, zoomTrans)[1]/width,1);
				lastZoomFactor = zoomTrans.k;
				
				for(var i =0; i< source.length;i++){{
					var downsampled = largestTriangleThreeBucket(source[i].source, width * .5 , lastMinX, lastMaxX, tsExtent[0], tsExtent[1] - tsExtent[0]);
					focus.select('.n' + i).datum(downsampled).attr('d', lines[i]);
					focus.select('.axisy'+ i).call(yAxiss[i]);
				}}

				for(var i = 0; i< sourceStripe.length;i++){{
					var downsampled = largestTriangleThreeBucket(sourceStripe[i].source, width * .5 , lastMinX, lastMaxX, tsExtent[0], tsExtent[1] - tsExtent[0]);
					focus.select('.na' + i).datum(downsampled).attr('d', areas[i]);
				}}
				
				focus.select('.axis--x').call(xAxiss[0])
				.selectAll('text')   
                        .style('text-anchor', 'end')
                        .attr('transform', 'rotate(-30)')
						.style('font-size', '12px');
				context.select('.brush').call(brush.move, xs[0].range().map(zoomTrans.invertX, zoomTrans));
			}}

			function largestTriangleThreeBucket(data, threshold, minX, maxX, minVal, deltaX) {{
				var floor = Math.floor, ceil = Math.ceil, abs = Math.abs;
								  
				var dataLength = data.length;
                var a = 0,  // Initially a is the first point in the triangle
                maxAreaPoint,
                maxArea,
                area,
                nextA;

                var minIndex = a;
                var maxIndex = dataLength - 1;

                for(var i = 0; i < dataLength; i++) {{
                    if(data[i].x < (minVal + floor(deltaX * minX))){{
                        minIndex = i;
                    }}

                    if(data[dataLength - i - 1].x >= (minVal + ceil(deltaX * maxX))){{
                        maxIndex = dataLength - i - 1;
                    }}
                }}

                a = minIndex;

				if (threshold >= (maxIndex-minIndex) || threshold === 0) {{
					var tmp = data.slice(minIndex,maxIndex + 1); // Nothing to do
					return tmp;
				}}
				
				var sampled = [], sampledIndex = 0;
				
				// Bucket size. Leave room for start and end data points
				var every = (maxIndex-minIndex-2) / (threshold - 2);				
                
				
				sampled[ sampledIndex ] = data[ a ]; // Always add the first point
				
				for (var i = 0; i < threshold - 2; i++) {{
					
					// Calculate point average for next bucket (containing c)
					var avgX = 0,
					avgY = 0,
					avgRangeStart = floor( minIndex + ( i + 1 ) * every ) + 1,
					avgRangeEnd = floor( minIndex + ( i + 2 ) * every ) + 1;
					avgRangeEnd = avgRangeEnd < dataLength ? avgRangeEnd : dataLength;
					
					var avgRangeLength = avgRangeEnd - avgRangeStart;
					
					for ( ; avgRangeStart<avgRangeEnd; avgRangeStart++ ) {{
						avgX += data[ avgRangeStart ].x * 1; // * 1 enforces Number (value may be Date)
						avgY += data[ avgRangeStart ].y;
					}}
					
					avgX /= avgRangeLength;
					avgY /= avgRangeLength;
					
					// Get the range for this bucket
					var rangeOffs = minIndex + floor( (i + 0) * every ) + 1,
					rangeTo = Math.min(minIndex + floor( (i + 1) * every ) + 1, maxIndex);
					
					// Point a
					var pointAX = data[ a ].x * 1, // enforce Number (value may be Date)
					pointAY = data[ a ].y;
					
					maxArea = area = -1;
					
					for ( ; rangeOffs < rangeTo; rangeOffs++ ) {{
                        
						// Calculate triangle area over three buckets
						area = abs( ( pointAX - avgX ) * ( data[ rangeOffs ].y - pointAY ) - ( pointAX - data[ rangeOffs ].x ) * ( avgY - pointAY )) * 0.5;
						
						if ( area > maxArea ) {{
							maxArea = area;
							maxAreaPoint = data[ rangeOffs ];
							nextA = rangeOffs; // Next a is this b
						}}
					}}
					
					sampled[ ++sampledIndex ] = maxAreaPoint; // Pick this point from the bucket
					a = nextA; // This a is the next a (chosen b)
				}}
				
				sampled[ ++sampledIndex ] = data[ maxIndex ]; // Always add last
				
				return sampled;
			}}
		</script>
	</body>
</html>
";
                                // Each load replaces the whole page, so any zoom or legend
                                // selection on the old page is lost. Inside the page, panning or
                                // pinching calls zoomed(), which rescales xs[0] from the
                                // full-range xs[1] and moves the brush to match. Dragging the
                                // brush calls brushed(), which sets the zoom to scale
                                // width/(s1-s0): a selection from 100 to 200 on a 400-wide strip
                                // gives scale 4, showing that quarter. brushed() returns early for
                                // events that come from a zoom, so the two do not keep triggering
                                // each other.
                                IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(() =>
                                {
                                    // Touch handling inside the page: a touch held 500 ms without
                                    // moving switches off pan and zoom. It then shows a vertical
                                    // line and a box listing, for each series, the sample nearest
                                    // the finger, found by bisecting on x and comparing screen
                                    // distance with the neighbour; a null value hides that entry.
                                    // The box moves to the right when the finger is in the left
                                    // half. Lifting the finger reattaches zoom and hides it all.
                                    // The timestamp uses formatDate, where hh turns hour 0 into 12
                                    // and 13 into 01.
                                    ChartLog.Source = new HtmlWebViewSource
                                    {
                                        BaseUrl = IoC.Instance.Resolve<IBaseUrl>()?.Get(),
                                        Html = html
                                    };
                                });
                            }
                            catch (Exception ex)
                            {
                                // Failures go to debug output only; ChartLog keeps its previous
                                // page.
                                System.Diagnostics.Debug.WriteLine(ex);
                            }
                        }
                        break;
                    // Re-zooms the already loaded log page to show the most recent hour, day, week
                    // or month. The scale is the data span divided by the window length, at least
                    // 1. The comparison uses localized ApplicaStrings values, and any other value
                    // does nothing.
                    case nameof(ViewModel.SelectedTimeWindows):
                        {
                            // Uses the log series, not the live ones. An empty or null list throws
                            // here, and the outer catch silently drops the re-zoom.
                            var ts = ViewModel.LogSeriesList.SelectMany(s => s.Source).Select(s => s.Date).OrderBy(s => s).ToList();

                            // Earliest to latest sample time; its unit is chosen per window below.
                            var dt = ts.Last() - ts.First();

                            // Hour window: the scale is dt.TotalHours, so 6 hours of data give 6.
                            if (ViewModel.SelectedTimeWindows == ApplicaStrings.Hour)
                            {
                                // The script uses the zoom and width globals of the loaded log
                                // page. Scaling by k and then translating by -width*(1-1/k) keeps
                                // the right edge fixed. With width 300 and scale 6 the x offset is
                                // 300*(1-6) = -1500, so x 300 maps to 6*300-1500 = 300 and the
                                // newest data stays at the right. The new transform fires
                                // zoomed(), which re-samples the lines and moves the brush.
                                string script = $@"
										var scale = {Math.Max(dt.TotalHours, 1d).ToString(CultureInfo.InvariantCulture)};
										d3.select(document.getElementById('container1')).call(zoom.transform, d3.zoomIdentity.scale(scale).translate(-width * (1 - 1/scale), 0));";

                                // Same iOS flattening as the live update script: line feeds become
                                // the backslash-n sequence, carriage returns and tabs are dropped.
                                if (DeviceInfo.Platform == DevicePlatform.iOS)
                                {
                                    script = script.Replace("\n", @"\n");
                                    script = script.Replace("\r", "");
                                    script = script.Replace("\t", "");
                                }

                                // Evaluated on the UI thread; the result of the evaluation is
                                // ignored.
                                IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(() =>
                                {
                                    ChartLog.EvaluateJavaScriptAsync(script);
                                });
                            }
                            else if (ViewModel.SelectedTimeWindows == ApplicaStrings.Week)
                            {
                                // Week window: the span in days divided by 7, so 21 days of data
                                // give scale 3 and show the last 7 days.
                                string script = $@"
										var scale = {Math.Max((dt.TotalDays / 7d), 1d).ToString(CultureInfo.InvariantCulture)};
										d3.select(document.getElementById('container1')).call(zoom.transform, d3.zoomIdentity.scale(scale).translate(-width * (1 - 1/scale), 0));";

                                if (DeviceInfo.Platform == DevicePlatform.iOS)
                                {
                                    script = script.Replace("\n", @"\n");
                                    script = script.Replace("\r", "");
                                    script = script.Replace("\t", "");
                                }

                                IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(() =>
                                {
                                    ChartLog.EvaluateJavaScriptAsync(script);
                                });
                            }
                            else if (ViewModel.SelectedTimeWindows == ApplicaStrings.Month)
                            {
                                // Month window: the span in days divided by 31, so 62 days give 2.
                                // Anything under 31 days stays at scale 1 and shows the whole
                                // span.
                                string script = $@"
										var scale = {Math.Max((dt.TotalDays / 31d), 1d).ToString(CultureInfo.InvariantCulture)};
										d3.select(document.getElementById('container1')).call(zoom.transform, d3.zoomIdentity.scale(scale).translate(-width * (1 - 1/scale), 0));";

                                if (DeviceInfo.Platform == DevicePlatform.iOS)
                                {
                                    script = script.Replace("\n", @"\n");
                                    script = script.Replace("\r", "");
                                    script = script.Replace("\t", "");
                                }

                                IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(() =>
                                {
                                    ChartLog.EvaluateJavaScriptAsync(script);
                                });
                            }
                            else if (ViewModel.SelectedTimeWindows == ApplicaStrings.Day)
                            {
                                // Day window: one day per screen width, the same scale the log
                                // page starts with.
                                string script = $@"
										var scale = {Math.Max((dt.TotalDays / 1d), 1d).ToString(CultureInfo.InvariantCulture)};
										d3.select(document.getElementById('container1')).call(zoom.transform, d3.zoomIdentity.scale(scale).translate(-width * (1 - 1/scale), 0));";

                                if (DeviceInfo.Platform == DevicePlatform.iOS)
                                {
                                    script = script.Replace("\n", @"\n");
                                    script = script.Replace("\r", "");
                                    script = script.Replace("\t", "");
                                }

                                IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(() =>
                                {
                                    ChartLog.EvaluateJavaScriptAsync(script);
                                });
                            }
                        }
                        break;
                    // Tab-selection flags decide which toolbar items apply. RefreshMenuItems
                    // changes ToolbarItems, so it runs on the UI thread.
                    case nameof(ViewModel.IsLiveTrendSelected):
                        IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(() =>
                        {
                            RefreshMenuItems();
                        });
                        break;
                    // RefreshMenuItems only reads IsLiveTrendSelected, but it runs again here so
                    // the menu is rechecked after any tab switch.
                    case nameof(ViewModel.IsPeriodicalSelected):
                        IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(() =>
                        {
                            RefreshMenuItems();
                        });
                        break;
                    // Same menu refresh as for the other selection flags.
                    case nameof(ViewModel.IsEventSelected):
                        IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(() =>
                        {
                            RefreshMenuItems();
                        });
                        break;
                    // Footer column 0 follows IsLiveTabSupported, column 1 IsGraphTabSupported and
                    // column 2 IsEventTabSupported. A width of 0 collapses a column, while Star
                    // lets the supported columns share the footer equally.
                    case nameof(ViewModel.IsLiveTabSupported):
                        IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(() =>
                        {
                            // The flag is read inside the UI-thread callback, so the width applied
                            // matches the value current when the callback runs.
                            Footer.ColumnDefinitions[0].Width = ViewModel.IsLiveTabSupported ? GridLength.Star : 0;
                        });
                        break;
                    case nameof(ViewModel.IsGraphTabSupported):
                        IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(() =>
                        {
                            // Same collapse-or-share rule for the second footer column.
                            Footer.ColumnDefinitions[1].Width = ViewModel.IsGraphTabSupported ? GridLength.Star : 0;
                        });
                        break;
                    case nameof(ViewModel.IsEventTabSupported):
                        IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(() =>
                        {
                            // Same rule for the third footer column.
                            Footer.ColumnDefinitions[2].Width = ViewModel.IsEventTabSupported ? GridLength.Star : 0;
                        });
                        break;
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
