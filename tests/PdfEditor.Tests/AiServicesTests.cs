using PdfEditor.AI;
using Xunit;

namespace PdfEditor.Tests;

public class AiServicesTests
{
    [Fact]
    public async Task SmartEdit_CorrectsMistakes_AndLeavesCleanTextAlone()
    {
        var service = new LocalSmartEditService();

        var bad = await service.GetSuggestionsAsync("i recieved teh the letter yesterday .", CancellationToken.None);
        Assert.Equal("I received the letter yesterday.", bad.CorrectedText);
        Assert.Equal("i recieved teh the letter yesterday .", bad.OriginalText);
        Assert.True(bad.Suggestions.Count >= 4);

        const string clean = "We received the letter yesterday. It had a map, e.g. the old one.\nThat that is fine.";
        var good = await service.GetSuggestionsAsync(clean, CancellationToken.None);
        Assert.Empty(good.Suggestions);
        Assert.Equal(good.OriginalText, good.CorrectedText);
    }

    [Fact]
    public async Task SmartEdit_SuggestsSplittingLongSentence_WithoutChangingIt()
    {
        var text = "This report " + string.Join(" ", Enumerable.Range(0, 15).Select(i => "covers " + (char)('a' + i) + "x")) + ".";
        var result = await new LocalSmartEditService().GetSuggestionsAsync(text, CancellationToken.None);
        Assert.Contains(result.Suggestions, s => s.StartsWith("Clarity"));
        Assert.Equal(text, result.CorrectedText);
    }

    [Fact]
    public async Task LocalLlm_LoadFromMissingPath_ThrowsAndStaysUnloaded()
    {
        using var llm = new LocalLlmService();
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "model.gguf");

        var ex = await Assert.ThrowsAsync<FileNotFoundException>(() => llm.LoadModelAsync(path, 2048, 0));
        Assert.Contains(path, ex.Message);
        Assert.False(llm.IsModelLoaded);
        await Assert.ThrowsAsync<InvalidOperationException>(() => llm.ClassifyDocumentAsync("text", CancellationToken.None));
    }
}
