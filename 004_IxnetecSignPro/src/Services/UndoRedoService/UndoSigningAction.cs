/*
 * Snapshots a PDF before signing so the signing can be undone. The constructor saves the
 * unmodified document to a temp file. Undo reloads it with the same password, passes it to the
 * callback, then deletes the file. Dispose or the finalizer delete the file if Undo never ran.
 * Redo is not supported.
 */
using System;
using System.IO;
using System.Security;

namespace Ixnetec.SignPro.Services.UndoRedoService
{
    internal class UndoSigningAction : IUndoRedoAction, IDisposable
    {
        private readonly IPdfDocumentService _documentService;
        private readonly SecureString _password;
        private readonly Action<Models.PdfDocumentModel> _undo;
        private string _filename;

        public UndoSigningAction(IPdfDocumentService documentService, Models.PdfDocumentModel unmodifiedDocument, Action<Models.PdfDocumentModel> undo)
        {
            _documentService = documentService;
            // With a null callback, no snapshot is taken and Undo does nothing.
            if (undo != null)
            {
                _password = unmodifiedDocument.DocumentPassword;
                _filename = Path.GetTempFileName();
                _undo = undo;
                documentService.TrySave(unmodifiedDocument, _filename);
            }
        }

        /// <summary>
        /// Being async void, this returns to the caller before the document has loaded and the
        /// callback has run.
        /// </summary>
        public async void Undo()
        {
            if (_undo != null)
            {
                Models.PdfDocumentModel document = await _documentService.Load(_filename, _password, 5);
                _undo(document);
                // Once the file is deleted, a later Dispose finds nothing to remove.
                DeleteFile();
            }

        }

        public void Redo() => throw new NotSupportedException();

        public bool HasRedo => false;

        bool disposedValue;
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Both the Dispose and finalizer paths delete the temp file.
                DeleteFile();
                disposedValue = true;
            }

        }

        private void DeleteFile()
        {
            if (!string.IsNullOrEmpty(_filename) && File.Exists(_filename))
            {
                File.Delete(_filename);
                // Clearing the name makes repeated deletes no-ops.
                _filename = null;
            }
        }

        ~UndoSigningAction()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
