/*
 * Runs a reading: the rule set's calculation profile and the birth data give the chart, stamped
 * with the rule set id, and Execute adds the reading text for the chosen theme. The user-defined
 * rule set is read from its store on every run, so a profile saved on the settings screen applies
 * at once (the catalog keeps the one it loaded at start). Calculation errors reach the caller.
 */
using FortuneKit.Domain;
using SukuyoPro.Core.Domain;
using SukuyoPro.Core.Services;
using SukuyoPro.Rulesets;

namespace SukuyoPro.Application.Readings;

public sealed record ReadingRequest(
    string DisplayName,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    Gender Gender,
    string RuleSetId,
    string Theme);

public sealed record ReadingResult(SukuyoChart Chart, string ReadingText);

public sealed class ExecuteReadingUseCase(
    ISukuyoCalculationEngine engine,
    IRuleSetCatalog catalog,
    IProfessionalReadingTextGenerator generator,
    IUserRuleSetStore userRuleSets)
{
    public ReadingResult Execute(ReadingRequest request)
    {
        var chart = ComputeChart(request);
        return new ReadingResult(chart, generator.Generate(chart, request.Theme));
    }

    public SukuyoChart ComputeChart(ReadingRequest request)
    {
        var profile = request.RuleSetId == JsonUserRuleSetStore.RuleSetId
            ? userRuleSets.Load() ?? catalog.GetRequired(request.RuleSetId).Profile
            : catalog.GetRequired(request.RuleSetId).Profile;
        var birth = new BirthProfile(request.DisplayName, request.BirthDate, request.BirthTime, request.Gender);
        return engine.Calculate(birth, profile) with { RuleSetId = request.RuleSetId };
    }
}

/// <summary>The reading themes the text generator writes a section for, in matching order.</summary>
public static class ReadingThemes
{
    public static IReadOnlyList<string> All { get; } = ["恋愛・結婚", "仕事・転職", "対人", "金運", "健康", "開運・択日"];
}
