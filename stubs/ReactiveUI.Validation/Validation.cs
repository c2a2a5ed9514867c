// Stand-in for the ReactiveUI.Validation package (not served). A validation rule ties a property
// to an observable of "is valid"; ReactiveValidationObject reports the messages of the rules that
// fail through INotifyDataErrorInfo, which Avalonia's data validation reads.
using System.Collections;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive.Linq;
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Collections;
using ReactiveUI.Validation.Contexts;
using ReactiveUI.Validation.States;

namespace ReactiveUI.Validation.States
{
    /// <summary>The state of one rule: valid, or not with its message.</summary>
    public sealed class ValidationState
    {
        public ValidationState(bool isValid, string text)
        {
            IsValid = isValid;
            Text = text;
        }

        public bool IsValid { get; }

        public string Text { get; }
    }
}

namespace ReactiveUI.Validation.Collections
{
    /// <summary>The messages of the rules of one property that fail.</summary>
    public sealed class ValidationText : List<string>
    {
        public ValidationText(IEnumerable<string> messages) : base(messages)
        {
        }

        public string ToSingleLine(string separator = ", ") => string.Join(separator, this);
    }
}

namespace ReactiveUI.Validation.Abstractions
{
    /// <summary>A view model whose properties carry validation rules.</summary>
    public interface IValidatableViewModel
    {
        ValidationContext ValidationContext { get; }
    }
}

namespace ReactiveUI.Validation.Contexts
{
    /// <summary>The rules of one view model and their current states.</summary>
    public sealed class ValidationContext : IDisposable
    {
        private readonly List<(string Property, Func<ValidationState> State)> _rules = new();
        private readonly List<IDisposable> _subscriptions = new();

        public event Action<string> PropertyStateChanged;

        public bool IsValid => _rules.All(r => r.State().IsValid);

        public ValidationText GetErrors(string property) =>
            new(_rules.Where(r => property == null || r.Property == property)
                .Select(r => r.State()).Where(s => !s.IsValid).Select(s => s.Text));

        public IDisposable Add(string property, IObservable<ValidationState> states)
        {
            var current = new ValidationState(true, string.Empty);
            _rules.Add((property, () => current));
            var subscription = states.Subscribe(state =>
            {
                current = state;
                PropertyStateChanged?.Invoke(property);
            });
            _subscriptions.Add(subscription);
            return subscription;
        }

        public void Dispose() => _subscriptions.ForEach(s => s.Dispose());
    }
}

namespace ReactiveUI.Validation.Helpers
{
    /// <summary>A ReactiveObject whose validation rules report through INotifyDataErrorInfo.</summary>
    public abstract class ReactiveValidationObject : ReactiveObject, IValidatableViewModel, INotifyDataErrorInfo
    {
        protected ReactiveValidationObject()
        {
            ValidationContext.PropertyStateChanged += property =>
            {
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(property));
                this.RaisePropertyChanged(nameof(HasErrors));
            };
        }

        public ValidationContext ValidationContext { get; } = new();

        public bool HasErrors => !ValidationContext.IsValid;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public IEnumerable GetErrors(string propertyName) => ValidationContext.GetErrors(propertyName);
    }
}

namespace ReactiveUI.Validation.Extensions
{
    public static class ValidatableViewModelExtensions
    {
        /// <summary>The property is valid while <paramref name="isValid"/> last said true.</summary>
        public static IDisposable ValidationRule<TViewModel, TProperty>(this TViewModel viewModel,
            Expression<Func<TViewModel, TProperty>> property, IObservable<bool> isValid, string message)
            where TViewModel : IReactiveObject, IValidatableViewModel =>
            viewModel.ValidationContext.Add(PropertyName(property),
                isValid.Select(valid => new ValidationState(valid, valid ? string.Empty : message)));

        /// <summary>The property is valid while <paramref name="isValid"/> holds for its value.</summary>
        public static IDisposable ValidationRule<TViewModel>(this TViewModel viewModel,
            Expression<Func<TViewModel, string>> property, Func<string, bool> isValid, string message)
            where TViewModel : IReactiveObject, IValidatableViewModel =>
            viewModel.ValidationRule(property, viewModel.WhenAnyValue(property).Select(isValid), message);

        private static string PropertyName<TViewModel, TProperty>(Expression<Func<TViewModel, TProperty>> property) =>
            property.Body is MemberExpression member ? member.Member.Name : property.Body.ToString();
    }
}
