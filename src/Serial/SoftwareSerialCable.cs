/*
 * Builds a bit-banged serial cable on a BitBangDevice. It has four output lines (clk, ext, rst,
 * asy) and one input line (di), each wired to a connector, plus a graph connector and a
 * SerialIOManager that drives them. The constructor fills in one frequency domain of 1 to 20000
 * with four sync configs. It then calls reset, so frequencies and line synchronization are set
 * before any I/O starts. Errors from the manager are re-raised through this class's Error event.
 */
using System;
using CableInterface.Serial;
using CableInterface.Serial.BitBang;

namespace Serial{
internal class SoftwareSerialCable:SerialCable,CableInterface.Serial.SerialInterface{
	
	public event errorProcDelegate Error;
	
	private BitBangDevice theDevice;
	
	private OutputConnector[] outputconnectors;
	private InputConnector[] inputconnectors;
	private GraphConnector graphconnector;
	
	
	internal Line[] lines;		
	internal OutputLine[] outputLines;
	internal InputLine diInputLine;
	private SerialIOManager theSerialIOManager;
	
	//State
	private SyncConfig currentconfig;
	private FreqDomain currentfreqdomain;
	private int currentclkfreq;
	private int currentasyncfreq;
	
	private Specifications specs;
	
	protected bool hiddenRunning;
	
	public SoftwareSerialCable(BitBangDevice theDevice):base()
	{
		this.theDevice=theDevice;
		
		outputconnectors=new OutputConnector[4];
		outputconnectors[0]=new OutputConnector();
		outputconnectors[1]=new OutputConnector();
		outputconnectors[2]=new OutputConnector();
		outputconnectors[3]=new OutputConnector();
		
		inputconnectors =new InputConnector[1];
		inputconnectors[0]=new InputConnector();
		
		graphconnector=new GraphConnector();
		
		specs= new Specifications();
		specs.domains=new FreqDomain[1];
		specs.domains[0]=new FreqDomain();
		specs.domains[0].low=1;
		specs.domains[0].high=20000;
		specs.domains[0].name="Low frequency";
		// The four configs differ only in the edges for ext (entry 1) and di (entry 4). Entry 3 is
		// never assigned and keeps edge's default value.
		specs.domains[0].configs=new SyncConfig[4];
		specs.domains[0].configs[0]=new SyncConfig();
		specs.domains[0].configs[0].lines=new edge[5];
		// Entry 0 is edge.both in every config, which makes clk the clk local line.
		specs.domains[0].configs[0].lines[0]=edge.both;
		specs.domains[0].configs[0].lines[1]=edge.rising;
		specs.domains[0].configs[0].lines[2]=edge.rising;
		specs.domains[0].configs[0].lines[4]=edge.falling;
		specs.domains[0].configs[1]=new SyncConfig();
		specs.domains[0].configs[1].lines=new edge[5];
		specs.domains[0].configs[1].lines[0]=edge.both;
		specs.domains[0].configs[1].lines[1]=edge.rising;
		specs.domains[0].configs[1].lines[2]=edge.rising;
		specs.domains[0].configs[1].lines[4]=edge.rising;
		specs.domains[0].configs[2]=new SyncConfig();
		specs.domains[0].configs[2].lines=new edge[5];
		specs.domains[0].configs[2].lines[0]=edge.both;
		specs.domains[0].configs[2].lines[1]=edge.falling;
		specs.domains[0].configs[2].lines[2]=edge.rising;
		specs.domains[0].configs[2].lines[4]=edge.falling;
		specs.domains[0].configs[3]=new SyncConfig();
		specs.domains[0].configs[3].lines=new edge[5];
		specs.domains[0].configs[3].lines[0]=edge.both;
		specs.domains[0].configs[3].lines[1]=edge.falling;
		specs.domains[0].configs[3].lines[2]=edge.rising;
		specs.domains[0].configs[3].lines[4]=edge.rising;
		
		lines=new Line[5];
		outputLines=new OutputLine[4];

		lines[0]=new OutputLine(graphconnector,0,CableInterface.Serial.line.clk);
		lines[1]=new OutputLine(graphconnector,0,CableInterface.Serial.line.ext);
		lines[2]=new OutputLine(graphconnector,0,CableInterface.Serial.line.rst);
		lines[3]=new OutputLine(graphconnector,0,CableInterface.Serial.line.asy);
		lines[4]=new InputLine(graphconnector,0,CableInterface.Serial.line.di);
		
		outputLines[0]=(OutputLine)lines[0];
		outputLines[1]=(OutputLine)lines[1];
		outputLines[2]=(OutputLine)lines[2];
		outputLines[3]=(OutputLine)lines[3];
			
		
		// Each output line pulls its bits from the matching connector.
		outputLines[0].connectOutputBitstream(outputconnectors[0]);
		outputLines[1].connectOutputBitstream(outputconnectors[1]);
		outputLines[2].connectOutputBitstream(outputconnectors[2]);
		outputLines[3].connectOutputBitstream(outputconnectors[3]);
		
		diInputLine=(InputLine)lines[4];
		diInputLine.connectInputBitstream(inputconnectors[0]);
		
		// The lines must exist before this call, because reset sets their frequencies and
		// synchronization.
		reset();
		
		theSerialIOManager=new SerialIOManager(lines,outputLines,diInputLine,theDevice,graphconnector);
		theSerialIOManager.Error+=new errorProcDelegate(theSerialIOManager_Error);
		
	}
	
	private void theSerialIOManager_Error(Exception ex)
	{
		if(Error != null)
			Error(ex);
	}

	//From SerialInterface	
	public Specifications getSpecifications()
	{
		return this.specs;
	}
	
	public void setFreq(int domain, int clkfreq, int asyncfreq)
	{
		// The bounds are inclusive. For example, 25000 in domain 0 throws, and an invalid domain
		// index fails on the array access.
		if(clkfreq < specs.domains[domain].low || clkfreq > specs.domains[domain].high){
			throw new CableException("Frequency outside given domain!");
		}
		currentfreqdomain=specs.domains[domain];
		currentclkfreq=clkfreq;
		currentasyncfreq=asyncfreq;
		
		// With reset's 10, clk runs at 20 (period 50000000), asy at 80 (12500000), and ext, rst
		// and di at 10 (100000000).
		lines[0].setFreq(clkfreq*2);	//These two lines already contain scaling for
		lines[3].setFreq(clkfreq*4*2);	//clk global and clk local
		lines[1].setFreq(asyncfreq);		//double& quad speed
		lines[2].setFreq(asyncfreq);
		lines[4].setFreq(asyncfreq);
	}
	
	public void setSyncConfig(int config)
	{
		// The config comes from the current domain, so setFreq must have been called first.
		currentconfig=currentfreqdomain.configs[config];
		
		//find clk local
		OutputLine clklocal=null;
		// Only output lines are searched. If several are marked both, the last one wins.
		for(int i=0;i<outputLines.Length; i++){
			if(currentconfig.lines[i]==edge.both){
				clklocal=outputLines[i];
			}
		}
		
		// Every other line, di included, is synchronized to clk local on its configured edge.
		for(int i=0;i<lines.Length; i++){
			if(lines[i]!=clklocal){
				clklocal.synchronizeLine(lines[i],currentconfig.lines[i]);
			}
		}
	}
	
	public void reset()
	{
		// Restores domain 0 with clock and async frequencies of 10, then config 0.
		setFreq(0,10,10);
		setSyncConfig(0);
		
	}
	
	public OutputConnector[] getOutputConnectors()
	{
		return outputconnectors;
	}
	
	public InputConnector[] getInputConnectors()
	{
		return inputconnectors;
	}
	
	public void start()
	{
		theSerialIOManager.start();
	}
	
	public void close()
	{
		theSerialIOManager.shutDown();
	}
	
	public GraphConnector getGraphConnector()
	{
		return graphconnector;
	}
	
	public SerialInterfaceType getSerialInterfaceType()
	{
		return SerialInterfaceType.BITBANG;
	}
	
	public FreqStatus getFreq()
	{
		// Returns null when the current domain matches no listed domain.
		for(int i=0;i<specs.domains.Length;i++){
			if(specs.domains[i]==currentfreqdomain)
				return new FreqStatus (i,currentclkfreq,currentasyncfreq);
				
		}
		return null; //not on a given freq domain
	}
	
	public int getSyncConfig()
	{
		// Finds the config index by reference, or returns -1.
		for(int i=0;i<currentfreqdomain.configs.Length;i++){
			for(int j=0;j<currentconfig.lines.Length;j++){
				if(currentconfig==currentfreqdomain.configs[i]){
					return i;
				}
			}
		}
		return -1;
	}
	
}}
