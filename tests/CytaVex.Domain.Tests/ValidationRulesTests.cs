/*
 * Checks the validation rules: when an act's amount requires approval under a rule, and when a
 * pending request becomes overdue.
 */
using CytaVex.Validations;

namespace CytaVex.Domain.Tests;

public class ValidationRulesTests
{
    [Fact]
    public void An_act_needs_approval_above_an_enabled_threshold_or_always_when_the_rule_says_so()
    {
        var discount = new ValidationRule { ActType = ValidationActType.Discount, Threshold = 10m, IsEnabled = true };

        // The threshold is exclusive: 10 needs no approval and 10.5 does. A disabled rule or a
        // null rule does not require approval.
        Assert.False(ValidationService.RequiresApproval(discount, 10m));
        Assert.True(ValidationService.RequiresApproval(discount, 10.5m));
        Assert.False(ValidationService.RequiresApproval(new ValidationRule { Threshold = 0m, IsEnabled = false }, 1_000m));
        Assert.True(ValidationService.RequiresApproval(new ValidationRule { AlwaysRequired = true, IsEnabled = true }, 0m));
        Assert.False(ValidationService.RequiresApproval(null, 1_000m));
    }

    [Fact]
    public void A_pending_request_is_overdue_after_a_week()
    {
        var filed = new DateTime(2026, 5, 4, 9, 0, 0);
        var request = new ValidationRequest { CreationTime = filed, Status = ValidationStatus.Pending };

        // Overdue begins exactly seven days after creation, and an approved request is not overdue
        // even after thirty days.
        Assert.False(ValidationService.IsOverdue(request, filed.AddDays(7).AddMinutes(-1)));
        Assert.True(ValidationService.IsOverdue(request, filed.AddDays(7)));
        Assert.False(ValidationService.IsOverdue(new ValidationRequest { CreationTime = filed, Status = ValidationStatus.Approved }, filed.AddDays(30)));
    }
}
