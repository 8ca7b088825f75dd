/*
 * Rebuilds the purchase list from the given products, with each entry showing the description and
 * price and asking BuyProductAction to buy that product's id when clicked.
 */
using System;
using System.Linq;
using Assets.Scripts.UI.Base;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class IAPScreen : BaseScreen
    {
        [SerializeField] private Transform productPrefab;
        [SerializeField] private Transform container;
        public Action<string> ShowToastAction { get; set; }
        public Action<string> BuyProductAction { get; set; }

        public void Init(Product[] products)
        {
            // The old children are copied into a list before being destroyed, so the hierarchy is
            // not changed while it is being enumerated.
            container
                .Cast<Transform>()
                .Select(child => child.gameObject)
                .ToList()
                .ForEach(Destroy);
            foreach (var product in products)
            {
                // Copied into a local so that each click handler captures its own product id.
                var prodId = product.definition.id;
                var instance = Instantiate(productPrefab, container) as Component;
                instance.GetComponentInChildren<Text>().text = $"{product.metadata.localizedDescription} \n {product.metadata.localizedPriceString}";
                instance.GetComponent<Button>().onClick.AddListener(() => BuyProductAction.Invoke(prodId));
            }
        }
    }
}
