/*
 * Shop button for one bonus package. Init fills the name, price, struck-out price, two bonus
 * icons, their quantities and the sale label from fixed values chosen by Type, then commits each
 * text so it shows. While the button is enabled, clicks are passed on through OnButtonPressed with
 * the package type, leaving the purchase itself to subscribers.
 */
using System;
using UnityEngine;

public class ShopPackageButton : MonoBehaviour
{
    public BonusPackageType Type;
    [SerializeField]
    private tk2dSprite[] _bonusIcons;
    [SerializeField]
    private TextMeshController[] _bonusQuantityText;
    [SerializeField] 
    private GUILocalizedText _nameTextMesh;
    [SerializeField]
    private TextMeshController _priceTextMesh;
    [SerializeField] 
    private TextMeshController _strikeoutTextMesh;
    [SerializeField]
    private tk2dUIItem _mainButton;
    [SerializeField]
    private TextMeshController _saleTextMesh;

    public event Action<BonusPackageType> OnButtonPressed;

    /// <summary>
    /// A Type outside the three packages skips the switch, and the texts are committed unchanged.
    /// The icon and quantity arrays need at least two elements each.
    /// </summary>
    public void Init()
    {
        switch (Type)
        {
            case BonusPackageType.Package1:
                _nameTextMesh.Element = LangElement.shop_pack_1;
                // Package 1 gives five of each of two bonuses for 2100 instead of 3500; 2100/3500
                // is 0.6, which matches the 40% label.
                _priceTextMesh.Text = 2100.ToString();
                _strikeoutTextMesh.Text = 3500.ToString();
                _bonusIcons[0].SetSprite("gameview_buster_hayfork");
                _bonusIcons[1].SetSprite("gameview_buster_plow");
                _bonusQuantityText[0].Text = string.Format("X{0}", 5);
                _bonusQuantityText[1].Text = string.Format("X{0}", 5);
                _saleTextMesh.Text = LangManager.GetText(LangElement.shopDialogSale) +" 40%";
                break;
            case BonusPackageType.Package2:
				_nameTextMesh.Element = LangElement.shop_pack_2;
				_priceTextMesh.Text = 2400.ToString();
				_strikeoutTextMesh.Text = 4800.ToString();
				_bonusIcons[0].SetSprite("gameview_buster_hayfork");
				_bonusIcons[1].SetSprite("gameview_buster_tornado");
				_bonusQuantityText[0].Text = string.Format("X{0}", 6);
				_bonusQuantityText[1].Text = string.Format("X{0}", 6);
				_saleTextMesh.Text = LangManager.GetText(LangElement.shopDialogSale) + " 50%";
				break;
            case BonusPackageType.Package3:
                _nameTextMesh.Element = LangElement.shop_pack_3;
                _priceTextMesh.Text = 2500.ToString();
                _strikeoutTextMesh.Text = 6300.ToString();
                _bonusIcons[0].SetSprite("gameview_buster_tornado");
                _bonusIcons[1].SetSprite("gameview_buster_plow");
                _bonusQuantityText[0].Text = string.Format("X{0}", 7);
                _bonusQuantityText[1].Text = string.Format("X{0}", 7);
                _saleTextMesh.Text = LangManager.GetText(LangElement.shopDialogSale) + " 60%";
                break;
        }
        // The text setters in the switch only store values; these calls apply them once all fields
        // are set.
        _nameTextMesh.UpdateText();
        _bonusQuantityText[0].Commit();
        _bonusQuantityText[1].Commit();
        _priceTextMesh.Commit();
        _strikeoutTextMesh.Commit();
        _saleTextMesh.Commit();
    }

    private void OnEnable()
    {
        _mainButton.OnClickUIItem += _mainButton_OnClickUIItem;
    }

    private void OnDisable()
    {
        _mainButton.OnClickUIItem -= _mainButton_OnClickUIItem;
    }

    private void _mainButton_OnClickUIItem(tk2dUIItem obj)
    {
        // With no subscribers the click is ignored.
        if (OnButtonPressed != null)
        {
            OnButtonPressed(Type);
        }
    }
}
