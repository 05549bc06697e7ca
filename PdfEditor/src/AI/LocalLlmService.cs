using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LLama;
using LLama.Common;
using LLama.Sampling;

namespace PdfEditor.AI
{
    /// <summary>
    /// Runs a local GGUF language model on the CPU (LLamaSharp) for the AI panel: questions about
    /// the open document, classification, key-data extraction and writing suggestions.
    /// Without a loaded model the window stays in OCR-only mode and never calls the prompts.
    /// </summary>
    public sealed class LocalLlmService : IDisposable
    {
        private LLamaWeights? _weights;
        private ModelParams? _modelParams;

        // Room kept in the context for the chat template and the instructions around the document.
        private const int PromptOverheadTokens = 256;

        public bool IsModelLoaded => _weights != null;

        /// <summary>
        /// Loads the model file. A missing file throws FileNotFoundException, whose message the
        /// window shows after "AI model could not be loaded: ".
        /// </summary>
        public async Task LoadModelAsync(string modelPath, int contextSize, int gpuLayers)
        {
            if (string.IsNullOrWhiteSpace(modelPath) || !File.Exists(modelPath))
                throw new FileNotFoundException($"Model file not found: {modelPath}", modelPath);

            var parameters = new ModelParams(modelPath)
            {
                ContextSize = (uint)Math.Max(512, contextSize),
                GpuLayerCount = Math.Max(0, gpuLayers)
            };

            var weights = await LLamaWeights.LoadFromFileAsync(parameters);

            // A second load replaces the model that was loaded before.
            _weights?.Dispose();
            _weights = weights;
            _modelParams = parameters;
        }

        public Task<string> AskAboutDocumentAsync(string context, string question, CancellationToken ct)
        {
            const int maxTokens = 512;
            return RunAsync(
                "You answer questions about a document using only the document's text. " +
                "If the text does not contain the answer, say that it does not.",
                "Document:\n" + FitToContext(context, question.Length, maxTokens) + "\n\nQuestion: " + question,
                maxTokens, ct);
        }

        public Task<string> ClassifyDocumentAsync(string text, CancellationToken ct)
        {
            const int maxTokens = 256;
            return RunAsync(
                "You classify documents.",
                "State the type of this document (for example invoice, contract, letter, report, resume, " +
                "form, receipt, manual), give a one-line reason, and list its main topics.\n\nDocument:\n" +
                FitToContext(text, 0, maxTokens),
                maxTokens, ct);
        }

        public Task<string> ExtractKeyDataAsync(string text, CancellationToken ct)
        {
            const int maxTokens = 512;
            return RunAsync(
                "You extract key data from documents.",
                "List the key data of this document, one \"Field: value\" per line: names, organisations, " +
                "dates, amounts, addresses, reference numbers. Leave out fields the document does not have.\n\nDocument:\n" +
                FitToContext(text, 0, maxTokens),
                maxTokens, ct);
        }

        public Task<string> SuggestImprovementsAsync(string text, CancellationToken ct)
        {
            const int maxTokens = 512;
            return RunAsync(
                "You are an editor who suggests grammar, clarity and style improvements.",
                "Suggest improvements to the grammar, clarity and style of this text, as a short list, " +
                "then give the improved text.\n\nText:\n" + FitToContext(text, 0, maxTokens),
                maxTokens, ct);
        }

        private async Task<string> RunAsync(string system, string prompt, int maxTokens, CancellationToken ct)
        {
            var weights = _weights ?? throw new InvalidOperationException("AI model is not loaded.");

            // The stateless executor makes a fresh context for each request, so requests do not
            // see each other's text.
            var executor = new StatelessExecutor(weights, _modelParams!)
            {
                ApplyTemplate = true,
                SystemMessage = system
            };
            var inference = new InferenceParams
            {
                MaxTokens = maxTokens,
                SamplingPipeline = new DefaultSamplingPipeline { Temperature = 0.2f }
            };

            var sb = new StringBuilder();
            await foreach (var piece in executor.InferAsync(prompt, inference, ct))
                sb.Append(piece);
            return sb.ToString().Trim();
        }

        /// <summary>
        /// Cuts the document text so that it, the other prompt text and the answer fit the
        /// context, at about three characters per token.
        /// </summary>
        private string FitToContext(string text, int otherChars, int answerTokens)
        {
            int contextTokens = (int)(_modelParams?.ContextSize ?? 2048);
            int maxChars = Math.Max(0, (contextTokens - answerTokens - PromptOverheadTokens) * 3 - otherChars);
            return text.Length <= maxChars ? text : text.Substring(0, maxChars);
        }

        public void Dispose()
        {
            _weights?.Dispose();
            _weights = null;
        }
    }
}
