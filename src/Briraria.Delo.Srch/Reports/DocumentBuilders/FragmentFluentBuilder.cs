/*
 * Collects styled text runs into paragraphs through chained calls. Add starts a run and makes it
 * the target of Bold, FontSize and the other style calls. SpaceBefore, SpaceAfter and Align write
 * to a draft settings object for the paragraph. NextParagraph or Build wraps the collected runs
 * and that draft into a ParagraphBlock and starts fresh drafts. A style call needs an Add in the
 * current paragraph first, or it throws InvalidOperationException.
 */
using Briraria.Delo.Srch.Reports.DocumentEnums;
using Briraria.Delo.Srch.Reports.Documents;
using Briraria.Delo.Srch.Reports.DocumentFragments;

namespace Briraria.Delo.Srch.Reports.DocumentBuilders
{
    public sealed class FragmentFluentBuilder
    {
        /// <summary>
        /// Committed paragraphs in commit order; Build returns this list itself, so a later commit
        /// on the same builder also shows up in a list a caller already holds.
        /// </summary>
        private readonly List<ParagraphBlock> _paragraphs = [];
        /// <summary>
        /// Replaced rather than cleared on commit, so later Add calls never change a list already
        /// handed to a ParagraphBlock.
        /// </summary>
        private List<TextFragment> _fragments = [];
        /// <summary>
        /// Target of the style calls; set by Add and cleared by ClearStyle and by each commit.
        /// </summary>
        private TextFragment? _current;
        /// <summary>
        /// Read only at commit, so spacing and alignment may be set before or after the runs are
        /// added.
        /// </summary>
        private ParagraphFragment _para = new();
        private string? _globalFont;

        #region Шрифт

        public FragmentFluentBuilder UseGlobalFont(string fontName)
        {
            _globalFont = fontName;

            return this;
        }

        public FragmentFluentBuilder ClearGlobalFont()
        {
            _globalFont = null;

            return this;
        }

        #endregion

        #region Фрагменты

        public FragmentFluentBuilder Add(string text)
        {
            // The global font is copied when the run is made, so a later UseGlobalFont does not
            // change this run, and FontName can still override it.
            _current = new TextFragment { Text = text, FontName = _globalFont };
            _fragments.Add(_current);

            return this;
        }

        public FragmentFluentBuilder Bold(bool v = true)
        {
            // The flag goes through the Action<bool> overload, so Bold(false) turns bold off again
            // on the current run.
            ApplyStyle(a => _current!.IsBold = a, v);

            return this;
        }

        public FragmentFluentBuilder Italic(bool v = true)
        {
            ApplyStyle(a => _current!.IsItalic = a, v);

            return this;
        }

        public FragmentFluentBuilder Underline(bool v = true)
        {
            ApplyStyle(a => _current!.IsUnderline = a, v);

            return this;
        }

        public FragmentFluentBuilder AllCaps(bool v = true)
        {
            ApplyStyle(a => _current!.AllCaps = a, v);

            return this;
        }

        public FragmentFluentBuilder FontName(string name)
        {
            ApplyStyle(() => _current!.FontName = name);

            return this;
        }

        public FragmentFluentBuilder FontSize(double size)
        {
            ApplyStyle(() => _current!.FontSize = size);

            return this;
        }

        public FragmentFluentBuilder TextColor(AvailableColors textColor)
        {
            ApplyStyle(() => _current!.TextColor = textColor);

            return this;
        }

        public FragmentFluentBuilder ClearStyle()
        {
            // Only forgets the current run: runs already added keep their styles, and style calls
            // throw until the next Add.
            _current = null;

            return this;
        }

        #endregion

        #region Параграф

        public FragmentFluentBuilder SpaceBefore(double pt)
        {
            _para.SpaceBefore = pt;

            return this;
        }

        public FragmentFluentBuilder SpaceAfter(double pt)
        {
            _para.SpaceAfter = pt;

            return this;
        }

        public FragmentFluentBuilder Align(AvailableParagraphAlignments a)
        {
            _para.ParagraphAlignmet = a;

            return this;
        }

        /// <summary>
        /// Закрывает текущий абзац и возвращает список всех построенных абзацев.
        /// </summary>
        public IReadOnlyList<ParagraphBlock> Build()
        {
            // Commits the draft first; with no Add since the last commit nothing is added, so an
            // unused builder returns an empty list.
            CommitParagraph();

            return _paragraphs;
        }

        #endregion

        /// <summary>
        /// Переходит к новому абзацу.
        /// </summary>
        public FragmentFluentBuilder NextParagraph()
        {
            CommitParagraph();
            
            return this;
        }

        #region helpers

        private void CommitParagraph()
        {
            // An empty draft is kept as it is, so spacing or alignment set before any Add carries
            // into the next paragraph, and two NextParagraph calls in a row make no blank
            // paragraph.
            if (_fragments.Count == 0)
            {
                return;                                 // пустой абзац не создаём
            }

            // фиксируем текущий абзац
            _paragraphs.Add(new ParagraphBlock(_fragments, _para));

            // готовим чистый «черновик» под следующий абзац
            _fragments = new List<TextFragment>();
            _para = new ParagraphFragment();
            _current = null;                         // style сбрасываем вместе с текущим run
        }

        /// <summary>
        /// Guards the closures, which dereference _current with the null-forgiving operator.
        /// </summary>
        private void ApplyStyle(Action setter)
        {
            if (_current == null)
            {
                throw new InvalidOperationException("Сначала вызовите Add().");
            }

            setter();
        }

        private void ApplyStyle(Action<bool> setter, bool value = true)
        {
            if (_current == null)
            {
                throw new InvalidOperationException("Сначала вызовите Add().");
            }

            setter(value);
        }

        #endregion
    }
}
