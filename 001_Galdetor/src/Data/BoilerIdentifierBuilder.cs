using System;
using System.Collections.Generic;

using Galdetor.Configuration;
using Galdetor.IO;
using Galdetor.Language;
using Galdetor.Model;

namespace Galdetor.Data
{
  /// <summary>
  /// Defines a factory class to create boiler identifiers.
  /// </summary>
  public class BoilerIdentifierBuilder
  {
    #region Fields

    private List<BoilerTypeBase> boilerTypeBaseList;

    private ConfigurationCache configurationCache;
    private LanguageDictionary languageDictionary;

    #endregion

    /// <summary>
    /// Defines a factory class to create boiler identifiers.
    /// </summary>
    /// <param name="configurationCache">Configuration cache to get loaded configuration.</param>
    /// <param name="fileManager">File manager to load boiler types.</param>
    public BoilerIdentifierBuilder(ConfigurationCache configurationCache, FileManager fileManager, LanguageDictionary languageDictionary)
    {
      this.configurationCache = configurationCache;
      this.languageDictionary = languageDictionary;

      this.boilerTypeBaseList = fileManager.LoadBoilerTypes();
    }

    /// <summary>
    /// Creates a boiler identifier based on the input boiler and heater module information.
    /// </summary>
    /// <param name="identificationDataModel">Identification data model to create boiler identifier.</param>
    /// <param name="protocolNumber">Boiler protocol.</param>
    /// <param name="manufacturerNumber">Boiler manufacturer.</param>
    /// <param name="boilerCode">boilerModuleCode.</param>
    /// <param name="parameterType">parameterType.</param>
    /// <returns>Created boiler identifier.</returns>
    public IBoilerIdentifier CreateBoilerIdentifier(DataModel identificationDataModel, Byte protocolNumber, Int32 manufacturerNumber, UInt32 boilerCode, UInt16 parameterType)
    {
        return CreateBoilerIdentifier(identificationDataModel, GetBoilerType(protocolNumber, manufacturerNumber, boilerCode, parameterType));
    }

    /// <summary>
    /// Creates a boiler identifier based on the information loaded from an identification data model.
    /// </summary>
    /// <param name="identificationDataModel">Identification data model to create boiler identifier.</param>
    /// <param name="protocolNumber">Protocol number.</param>
    /// <returns></returns>
    public IBoilerIdentifier CreateBoilerIdentifier(DataModel identificationDataModel, Byte protocolNumber)
    {
        return CreateBoilerIdentifier(identificationDataModel, GetBoilerType(protocolNumber, identificationDataModel.GetData((long)identificationDataModel.DeviceIdentifier.Address)));
    }

    /// <summary>
    /// Creates a boiler identifier based on the input boiler type text.
    /// </summary>
    /// <param name="identificationDataModel">Identification data model to create boiler identifier.</param>
    /// <param name="boilerTypeText">Boiler type text.</param>
    /// <param name="boilerName">Boiler name</param>
    /// <returns></returns>
    public IBoilerIdentifier CreateBoilerIdentifier(DataModel identificationDataModel, String boilerTypeText, String boilerName)
    {
        BoilerType boilerType = GetBoilerType(boilerTypeText);
        boilerType.Name = boilerName;
        return CreateBoilerIdentifier(identificationDataModel, boilerType);
    }

    /// <summary>
    /// Creates a boiler identifier for a CAN Open based on the input boiler type text.
    /// </summary>
    /// <param name="identificationDataModel">Identification data model to create boiler identifier.</param>
    /// <param name="boilerTypeText">Boiler type text.</param>
    /// <param name="boilerName">Boiler name</param>
    /// <returns></returns>
    public IBoilerIdentifier CreateBoilerIdentifierFromCANDataFile(DataModel identificationDataModel, String boilerTypeText, String boilerName)
    {
      BoilerType boilerType = GetBoilerType(boilerTypeText);
      boilerType.Name = boilerName;
      // CANopen from a data file skips configurationCache.UpdateBoilerIdentification, unlike the
      // other creation paths.
      return new CANopenBoilerIdentifier(identificationDataModel, boilerType, 31);
    }

    private IBoilerIdentifier CreateBoilerIdentifier(DataModel identificationDataModel, BoilerType boilerType)
    {
        BoilerIdentifier boilerIdentifier = null;

        // Each protocol number maps to a subclass with a fixed block size; an unknown protocol
        // throws before the cache is updated.
        if (boilerType.ProtocolNumber == 4)
        {
            boilerIdentifier = new SiemensBSBBoilerIdentifier(identificationDataModel, boilerType, 9);
        }
        else if (boilerType.ProtocolNumber == 2)
        {
            boilerIdentifier = new AvantaBoilerIdentifier(identificationDataModel, boilerType, 16);
        }
        else if (boilerType.ProtocolNumber == 1)
        {
            boilerIdentifier = new ZalsarelBoilerIdentifier(identificationDataModel, boilerType, 16);
        }
        else if (boilerType.ProtocolNumber == 3)
        {
            boilerIdentifier = new MCBABoilerIdentifier(identificationDataModel, boilerType, 8);
        }
        else if (boilerType.ProtocolNumber == 5)
        {
            boilerIdentifier = new RalviniaBoilerIdentifier(identificationDataModel, boilerType, 6);
        }
        else if (boilerType.ProtocolNumber == 6)
        {
            boilerIdentifier = new CANopenBoilerIdentifier(identificationDataModel, boilerType, 31);
        }
        else
        {
            throw new ArgumentException("CreateBoilerIdentifier(), unknown protocol nr for boiler type: " + boilerType.Name + ".");
        }

        configurationCache.UpdateBoilerIdentification(boilerIdentifier);
        return boilerIdentifier;
    }

    private BoilerType GetBoilerType(String boilerTypeText)
    {
      try
      {
          // The text format is "protocol.manufacturer.code.paramType"; missing parts or bad
          // numbers are wrapped in a general Exception.
          String[] boilerInfo = boilerTypeText.Split('.');
          Byte protocolNumber = Byte.Parse(boilerInfo[0]);
          Int32 manufacturerNumber = Int32.Parse(boilerInfo[1]);
          UInt32 boilerCode = UInt32.Parse(boilerInfo[2]);
          UInt16 parameterType = UInt16.Parse(boilerInfo[3]);

          return GetBoilerType(protocolNumber, manufacturerNumber, boilerCode, parameterType);
      }
      catch (Exception exception)
      {
        throw new Exception("An error occurred during boiler identification.", exception);
      }
    }

    private BoilerType GetBoilerType(Byte protocolNumber, Byte[] psuIdentificationData)
    {
        // Identification data carries no manufacturer, so 11 is always used on this path.
        int manufacturerNumber = 11;
        UInt32 boilerCode = DeviceIdentifier.GetDeviceVersion(DeviceType.PSU, protocolNumber, psuIdentificationData);
        UInt16 parameterType = DeviceIdentifier.GetParameterType(DeviceType.PSU, protocolNumber, psuIdentificationData);

        return GetBoilerType(protocolNumber, manufacturerNumber,boilerCode,parameterType);
    }

    private BoilerType GetBoilerType(Byte protocolNumber, Int32 manufacturerNumber,UInt32 boilerCode, UInt16 parameterType)
    {
      BoilerType boilerType = null;

      BoilerTypeBase boilerTypeBase = null;
      foreach (BoilerTypeBase item in this.boilerTypeBaseList) {
          // The first match wins; parameterType is not part of the match and is attached
          // afterwards.
          if (item.BoilerCode == boilerCode && item.ProtocolNumber == protocolNumber && item.ManufacturerNr == manufacturerNumber) {
              boilerTypeBase = item;
              break;
          }
      }

      if (null != boilerTypeBase) {
          boilerType = new BoilerType(boilerTypeBase, parameterType);
      }
      else {
          // Because of EPR it is allowed to load boiler configurations of an unknown boiler type
          boilerType = new BoilerType(new BoilerTypeBase(protocolNumber, manufacturerNumber, boilerCode, null), parameterType);
          boilerType.Name = languageDictionary.GetText( DICTIONARY_TAG.TEXT_UNKNOWN_BOILER);
      }

      return boilerType;
    }
  }
}
