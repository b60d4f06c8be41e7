/*
 * Holds an editable copy of a note annotation's content, page and rectangle. The constructor
 * copies these from the model through Reset, and edits stay local to this view model. UpdateModel
 * writes the edits back, while calling Reset before that discards them. Author is always read
 * straight from the model.
 */
using Prism.Mvvm;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Contracts;
using System.Windows;

namespace Ixnetec.SignPro.ViewModels
{
    public class TextCommentAnnotationViewModel : BindableBase, ITextAnnotationInfo
    {
        private readonly NoteAnnotationModel _model;
        private string _content;
        private int _pageIndex;
        private Rect _rect;

        public TextCommentAnnotationViewModel(NoteAnnotationModel model)
        {
            _model = model;
            Reset();
        }

        public NoteAnnotationModel Model => _model;

        /// <summary>
        /// These setters raise PropertyChanged on every assignment, even with an equal value, so
        /// Reset always refreshes bindings.
        /// </summary>
        public int PageIndex
        {
            get => _pageIndex;
            set
            {
                _pageIndex = value;
                RaisePropertyChanged(nameof(PageIndex));
            }
        }

        public Rect Rect
        {
            get => _rect;
            set
            {
                _rect = value;
                RaisePropertyChanged(nameof(Rect));
            }
        }

        public string Content
        {
            get => _content;
            set
            {
                _content = value;
                RaisePropertyChanged(nameof(Content));
            }
        }

        public string Author => _model.Author;

        public void Reset()
        {
            Content = _model.Content;
            PageIndex = _model.PageIndex;
            Rect = _model.Rect;
        }

        public void UpdateModel()
        {
            _model.Content = Content;
            _model.PageIndex = PageIndex;
            _model.Rect = Rect;
        }
    }
}
