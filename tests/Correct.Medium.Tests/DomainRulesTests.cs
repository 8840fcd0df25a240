/*
 * Unit tests for three domain pieces. Merging validation results gives the worst state and keeps
 * both message lists. The handler factory throws for a key whose metadata names another handler
 * type or that has no metadata. The field settings resolver matches names regardless of case.
 */
using Autofac;
using Correct.Medium.App.Worker.Autofac;
using Correct.Medium.Domain;
using Correct.Medium.Domain.Configuration.Fields;
using Correct.Medium.Domain.Handlers;
using Correct.Medium.Domain.Validation;
using Xunit;

namespace Correct.Medium.Tests;

public class DomainRulesTests
{
    [Fact]
    public void ValidationResult_state_follows_the_worst_merged_message()
    {
        var success = new ValidationResult([], []);
        var warning = success.Merge(new ValidationResult([new ValidationWarning { Message = "w" }], []));
        var error = warning.Merge(new ValidationResult([], [new ValidationError("e")]));

        // The receiver still reads Success after both merges, so Merge leaves the instance it is
        // called on unchanged.
        Assert.Equal(ValidationStates.Success, success.State);
        Assert.Equal(ValidationStates.Warning, warning.State);
        Assert.Equal(ValidationStates.Error, error.State);
        Assert.Equal(["w"], error.Warnings.Select(w => w.Message));
        Assert.Equal(["e"], error.Errors.Select(e => e.Message));
    }

    [Fact]
    public void HandlersFactory_throws_for_a_key_not_registered_as_that_type()
    {
        using var container = new ContainerBuilder().Build();
        var factory = new HandlersFactory(container, new HandlersMetadata([new HandlerMetadata { Key = "FileSystem", Type = HandlerTypes.Input }]));

        Assert.Throws<HandlerException>(() => factory.GetOutputHandlers("FileSystem"));
        Assert.Throws<HandlerException>(() => factory.GetInputHandlers("Excel"));
        // The container has nothing registered, so a key whose metadata matches the requested type
        // yields an empty list rather than an exception.
        Assert.Empty(factory.GetInputHandlers("FileSystem"));
    }

    [Fact]
    public void FieldSettingsResolver_ignores_case()
    {
        var settings = new FieldSettings();
        var resolver = new FieldSettingsResolver(new Dictionary<string, FieldSettings> { ["InvoiceNumber"] = settings });

        Assert.Same(settings, resolver.Resolve("invoicenumber"));
        // A name absent from the dictionary gives null rather than throwing, and GetFieldNames
        // returns the key in its original casing.
        Assert.Null(resolver.Resolve("Amount"));
        Assert.Equal(["InvoiceNumber"], resolver.GetFieldNames());
    }
}
