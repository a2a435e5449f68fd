/*
 * Records one store purchase with its token, state, product, price and the store it came from.
 */
using System;

namespace DataTransferObjectsLib
{
public class PurchaseDto
{
  public string Id { get; set; }
  public decimal Payload { get; set; }
  public string GoogleInternalPurchaseId { get; set; }
  public string UserId { get; set; }
  public string PurchToken { get; set; }
  public string PurchasingState { get; set; }
  public DateTimeOffset DatePurchased { get; set; }
  public string ProductId { get; set; }
  public string Price { get; set; }
  public bool IsCanceled { get; set; }
  public FromStore FromStore { get; set; }
}

/// <summary>
/// Google, Apple and Any are aliases of GooglePlay, AppStore and Undefined. Parsing either name
/// gives the same value, and ToString may return either name.
/// </summary>
public enum FromStore
{
  Undefined = 0,
  AppStore = 1,
  GooglePlay = 2,
  Google = GooglePlay,
  Apple = AppStore,
  Any = Undefined
}
}
