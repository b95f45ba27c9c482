/*
 * The customer screen's use cases: prepare the store, search, register, update and delete
 * customers, and record and list their readings. Each one passes through to ICustomerRepository;
 * registering and updating refuse a blank name.
 */
using FortuneKit.Application.Readings;

namespace FortuneKit.Application.Customers;

public sealed class InitializeCustomerStoreUseCase
{
    private readonly ICustomerRepository _repository;

    public InitializeCustomerStoreUseCase(ICustomerRepository repository) => _repository = repository;

    public Task ExecuteAsync() => _repository.InitializeAsync();
}

public sealed class SearchCustomersUseCase
{
    private readonly ICustomerRepository _repository;

    public SearchCustomersUseCase(ICustomerRepository repository) => _repository = repository;

    public Task<IReadOnlyList<CustomerSummaryDto>> ExecuteAsync(CustomerSearchQuery query) => _repository.SearchAsync(query);
}

public sealed class CreateCustomerUseCase
{
    private readonly ICustomerRepository _repository;

    public CreateCustomerUseCase(ICustomerRepository repository) => _repository = repository;

    public Task<CustomerDetailDto> ExecuteAsync(CreateCustomerRequest request)
    {
        CustomerRules.RequireName(request.DisplayName);
        return _repository.CreateAsync(request);
    }
}

public sealed class UpdateCustomerUseCase
{
    private readonly ICustomerRepository _repository;

    public UpdateCustomerUseCase(ICustomerRepository repository) => _repository = repository;

    public Task<CustomerDetailDto> ExecuteAsync(UpdateCustomerRequest request)
    {
        CustomerRules.RequireName(request.DisplayName);
        return _repository.UpdateAsync(request);
    }
}

/// <summary>顧客とその鑑定履歴をすべて削除する（元に戻せない）。</summary>
public sealed class DeleteCustomerUseCase
{
    private readonly ICustomerRepository _repository;

    public DeleteCustomerUseCase(ICustomerRepository repository) => _repository = repository;

    public Task ExecuteAsync(string customerId) => _repository.DeleteAsync(customerId);
}

public sealed class CreateReadingSessionUseCase
{
    private readonly ICustomerRepository _repository;

    public CreateReadingSessionUseCase(ICustomerRepository repository) => _repository = repository;

    public Task<ReadingSessionDto> ExecuteAsync(CreateReadingSessionRequest request) => _repository.AddReadingSessionAsync(request);
}

public sealed class ListReadingSessionsUseCase
{
    private readonly ICustomerRepository _repository;

    public ListReadingSessionsUseCase(ICustomerRepository repository) => _repository = repository;

    public Task<IReadOnlyList<ReadingSessionDto>> ExecuteAsync(string customerId, int limit)
        => _repository.ListReadingSessionsAsync(customerId, limit);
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
