/*
 * The customer screen's use cases: prepare the store, search, register, update and delete
 * customers, and record and list their readings. Each one passes through to ICustomerRepository;
 * registering and updating refuse a blank name.
 */
using FortuneKit.Application.Readings;

namespace FortuneKit.Application.Customers;

public sealed class InitializeCustomerStoreUseCase(ICustomerRepository repository)
{
    public Task ExecuteAsync() => repository.InitializeAsync();
}

public sealed class SearchCustomersUseCase(ICustomerRepository repository)
{
    public Task<IReadOnlyList<CustomerSummaryDto>> ExecuteAsync(CustomerSearchQuery query) => repository.SearchAsync(query);
}

public sealed class CreateCustomerUseCase(ICustomerRepository repository)
{
    public Task<CustomerDetailDto> ExecuteAsync(CreateCustomerRequest request)
    {
        CustomerRules.RequireName(request.DisplayName);
        return repository.CreateAsync(request);
    }
}

public sealed class UpdateCustomerUseCase(ICustomerRepository repository)
{
    public Task<CustomerDetailDto> ExecuteAsync(UpdateCustomerRequest request)
    {
        CustomerRules.RequireName(request.DisplayName);
        return repository.UpdateAsync(request);
    }
}

/// <summary>顧客とその鑑定履歴をすべて削除する（元に戻せない）。</summary>
public sealed class DeleteCustomerUseCase(ICustomerRepository repository)
{
    public Task ExecuteAsync(string customerId) => repository.DeleteAsync(customerId);
}

public sealed class CreateReadingSessionUseCase(ICustomerRepository repository)
{
    public Task<ReadingSessionDto> ExecuteAsync(CreateReadingSessionRequest request) => repository.AddReadingSessionAsync(request);
}

public sealed class ListReadingSessionsUseCase(ICustomerRepository repository)
{
    public Task<IReadOnlyList<ReadingSessionDto>> ExecuteAsync(string customerId, int limit)
        => repository.ListReadingSessionsAsync(customerId, limit);
}

internal static class CustomerRules
{
    public static void RequireName(string displayName)
    {
        if (string.IsNullOrWhiteSpace(displayName))
        {
            throw new ArgumentException("顧客名を入力してください。", nameof(displayName));
        }
    }
}
